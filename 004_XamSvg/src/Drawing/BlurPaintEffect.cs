/*
 * Turns a radius, read by the base filter from SVG attributes, into a normal-style Android blur
 * mask filter and sets it on paints.
 */
namespace Drawing
{
    using Android.Graphics;

    using System.Collections.Generic;

    internal class BlurPaintEffect : global::a.FilterBase, IPaintEffect
    {
        private readonly BlurMaskFilter filter;

        public BlurPaintEffect(Dictionary<string, string> attribs)
            : base(attribs)
        {
            // The radius is doubled, so a radius of 3 becomes a blur of 6.
            float radius = Radius * 2f;
            filter = new BlurMaskFilter(radius, BlurMaskFilter.Blur.Normal);
        }

        public void ApplyPaint(Paint paint)
        {
            paint.SetMaskFilter(filter);
        }
    }
}
