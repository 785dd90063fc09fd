/*
 * Builds an open Android Path from a flat x,y array: the first pair starts the path and each later
 * pair adds a straight line to it.
 */
namespace Drawing
{
    using Android.Graphics;

    internal class PolylineBuilder
    {
        /// <summary>
        /// Builds a path from points.
        /// </summary>
        internal static Path BuildPolyline(float[] points)
        {
            var path = new Path();
            path.MoveTo(points[0], points[1]);
            // This expects at least one pair and an even number of values.
            for (int i = 2; i < points.Length; i += 2)
            {
                var x = points[i];
                var y = points[i + 1];
                path.LineTo(x, y);
            }

            return path;
        }
    }
}
