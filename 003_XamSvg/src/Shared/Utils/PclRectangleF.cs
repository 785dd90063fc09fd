/*
 * Mutable float rectangle stored as origin plus size; its edge properties are computed on each
 * read.
 */
namespace XamSvg.Shared.Utils
{
    public class PclRectangleF
    {
        public PclRectangleF()
        {
        }

        public PclRectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        /// <summary>
        /// Top is Y and Bottom is Y + Height, so (10, 20, 5, 8) gives Bottom 28 and Right 15.
        /// </summary>
        public float Bottom => Y + Height;

        public float Left => X;

        public float Right => X + Width;

        public float Top => Y;
    }
}
