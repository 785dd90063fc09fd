/*
 * Mutable float point; IsZero is true only when both coordinates are exactly 0.
 */
namespace XamSvg.Shared.Utils
{
    public struct PclPointF
    {
        public PclPointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public bool IsZero => X == 0 && Y == 0;
        public float X { get; set; }

        public float Y { get; set; }
    }
}
