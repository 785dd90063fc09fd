/*
 * Internal mutable float size; IsEmpty needs both dimensions exactly 0, so a 0 by 5 size is not
 * empty.
 */
namespace XamSvg.Shared.Utils
{
    struct PclSizeF
    {
        public PclSizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public bool IsEmpty => Width == 0 && Height == 0;

        public float Width { get; set; }
        public float Height { get; set; }
    }
}
