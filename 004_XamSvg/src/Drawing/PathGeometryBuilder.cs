/*
 * Records path commands from the base path-data handler into an Android Path, converting double
 * coordinates to float. Elliptical arcs are turned into cubic Béziers: segments of at most 90
 * degrees are computed on the unit circle, mapped onto the ellipse with a scale, rotate and
 * translate matrix, then appended. The fill rule sets both the base class flag and the Path's fill
 * type.
 */
namespace Drawing
{
    using System.Diagnostics.CodeAnalysis;
    using Android.Graphics;
    using System;
    using Localization;
    using XamSvg.Shared.Utils;

    internal class PathGeometryBuilder : PathDataHandler
    {
        private readonly Path path = new Path();
        private readonly RectF rect = new RectF();

        protected override void SetFillRule(string fillRule)
        {
            // Only an exact match to this table string selects even-odd filling; any other value
            // gives nonzero winding.
            if (fillRule == StringTable.GetString56())
            {
                isEvenOdd = true;
                path.SetFillType(Path.FillType.EvenOdd);
            }
            else
            {
                isEvenOdd = false;
                path.SetFillType(Path.FillType.Winding);
            }
        }

        protected override void MoveTo(double x, double y)
        {
            path.MoveTo((float)x, (float)y);
        }

        protected override void CubicTo(double x1, double y1, double x2, double y2, double x, double y)
        {
            path.CubicTo((float)x1, (float)y1, (float)x2, (float)y2, (float)x, (float)y);
        }

        protected override void QuadTo(double x1, double y1, double x2, double y2)
        {
            path.QuadTo((float)x1, (float)y1, (float)x2, (float)y2);
        }

        protected override void ArcTo(
                double cx, double cy, double rx, double ry,
                double start, double extent, double angle,
                double currentX, double currentY)
        {
            var points = ComputeArcCurves(start, extent);

            var m = new Matrix();
            // The order matters: scaling by the radii stretches the unit circle into the ellipse,
            // then it is rotated by angle degrees, then moved to the centre.
            m.PostScale((float)rx, (float)ry);
            m.PostRotate((float)angle);
            m.PostTranslate((float)cx, (float)cy);
            m.MapPoints(points);

            // The final end point is replaced by currentX and currentY, so the arc ends exactly
            // there rather than at the rounded computed position.
            points[points.Length - 2] = (float)currentX;
            points[points.Length - 1] = (float)currentY;

            // Each group of six floats is one cubic, made of two control points and an end point;
            // its start is the path's current point.
            for (int i = 0; i < points.Length; i += 6)
            {
                path.CubicTo(
                    points[i], points[i + 1],
                    points[i + 2], points[i + 3],
                    points[i + 4], points[i + 5]);
            }
        }

        private float[] ComputeArcCurves(double start, double extent)
        {
            // One segment for each started 90 degrees, so an extent of 135 gives 2 segments and an
            // extent of 90 gives 1.
            int segments = (int)Math.Ceiling(Math.Abs(extent) / 90.0);

            start = ToRadians(start);
            extent = ToRadians(extent);
            var angleInc = (float)(extent / segments);
            // This is 4/3·tan(θ/4), written as sin(θ/2)/(1+cos(θ/2)); for a 90-degree segment it
            // is about 0.5523.
            var controlLength = 4.0 / 3.0 * Math.Sin(angleInc / 2.0) / (1.0 + Math.Cos(angleInc / 2.0));
            var coords = new float[segments * 2 * 3];
            var k = 0;
            for (int i = 0; i < segments; i++)
            {
                var angle = start + i * angleInc;
                var dx = Math.Cos(angle);
                var dy = Math.Sin(angle);

                // The first control point sits controlLength along the tangent at the segment's
                // start point (cos, sin).
                coords[k++] = (float)(dx - controlLength * dy);
                coords[k++] = (float)(dy + controlLength * dx);

                var angle2 = angle + angleInc;
                dx = Math.Cos(angle2);
                dy = Math.Sin(angle2);

                // The second control point sits controlLength back along the tangent at the
                // segment's end.
                coords[k++] = (float)(dx + controlLength * dy);
                coords[k++] = (float)(dy - controlLength * dx);

                coords[k++] = (float)dx;
                coords[k++] = (float)dy;
            }

            return coords;
        }

        protected override void Close()
        {
            path.Close();
        }
    }
}
