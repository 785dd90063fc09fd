namespace XamSvg
{
    using Android.Graphics;


    /// <summary>
    /// A parsed SVG image, capable of returning an <see cref="Android.Graphics.Picture"/>.
    /// </summary>
    public class Svg
    {
        /// <summary>
        /// Stores the given picture and both bounds by reference; all three are read-only from
        /// outside the class.
        /// </summary>
        public Svg(Picture pPicture, RectF pBounds, RectF pComputedBounds)
        {
            this.Picture = pPicture;
            this.Bounds = pBounds;
            this.ComputedBounds = pComputedBounds;
        }

        public Picture Picture { get; private set; }

        public RectF Bounds { get; private set; }

        public RectF ComputedBounds { get; private set; }
    }
}
