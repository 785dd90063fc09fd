/*
 * Wraps an Android graphics Matrix behind IMatrix. Each transform call pre-concatenates, so a
 * newly added step acts on points before the transforms already in the matrix. RotateAround builds
 * on this order.
 */
namespace Drawing
{
    using Android.Graphics;

    using System;

    using XamSvg.Shared.Utils;

    internal sealed class AndroidMatrix : IMatrix, IDisposable
    {
        public Matrix NativeMatrix = new Matrix();

        public AndroidMatrix()
        {
            // Reset leaves the matrix as identity, so the first transform added starts from no
            // change.
            this.NativeMatrix.Reset();
        }

        public void Concat(IMatrix matrix)
        {
            // Pre-concatenation applies the argument's transform to points first; the cast
            // requires the argument to be an AndroidMatrix.
            this.NativeMatrix.PreConcat(((AndroidMatrix)matrix).NativeMatrix);
        }

        public void SetValues(float r11, float r12, float r13, float r21, float r22, float r23)
        {
            // The six values fill the first two rows in row-major order; the fixed last row 0,0,1
            // keeps the matrix affine.
            this.NativeMatrix.SetValues(new[] { r11, r12, r13, r21, r22, r23, 0f, 0f, 1f });
        }

        public void Translate(float tx, float ty)
        {
            this.NativeMatrix.PreTranslate(tx, ty);
        }

        public void Scale(float sx, float sy)
        {
            this.NativeMatrix.PreScale(sx, sy);
        }

        public void Skew(float v1, float v2)
        {
            this.NativeMatrix.PreSkew(v1, v2);
        }

        public void Rotate(float angleDeg)
        {
            this.NativeMatrix.PreRotate(angleDeg);
        }

        public PclPointF TransformPoint(PclPointF point)
        {
            var pts = new[] { point.X, point.Y };
            // MapPoints overwrites the array in place, so the result is read back from pts.
            this.NativeMatrix.MapPoints(pts);
            return new PclPointF(pts[0], pts[1]);
        }

        public void RotateAround(float v1, float v2, float v3)
        {
            // With pre-concatenation, points are first shifted by (-v2,-v3), then rotated by v1
            // degrees, then shifted back, which rotates them about (v2,v3).
            Translate(v2, v3);
            Rotate(v1);
            Translate(-v2, -v3);
        }

        public void Dispose()
        {
            this.NativeMatrix.Dispose();
        }
    }
}
