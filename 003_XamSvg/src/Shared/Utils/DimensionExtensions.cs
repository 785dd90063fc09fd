using System;
using XamSvg.Shared.Cross;

namespace XamSvg.Shared.Utils
{
    public static class DimensionExtensions
    {
        /// <summary>
        /// Sizes width by height into a space of maxWidth by maxHeight as the fill mode says,
        /// writes the new size back and also returns it. A limit of 0 or less means no limit on
        /// that side; with no limit at all, or an empty size, the size is kept.
        /// </summary>
        public static Tuple<double, double> Scale(ref double width, ref double height, double maxWidth, double maxHeight, SvgFillMode fillMode)
        {
            var hasMaxW = maxWidth > 0;
            var hasMaxH = maxHeight > 0;
            if (width > 0 && height > 0 && (hasMaxW || hasMaxH))
            {
                if (fillMode == SvgFillMode.Fill || fillMode == SvgFillMode.ToBounds)
                {
                    if (hasMaxW)
                    {
                        width = maxWidth;
                    }
                    if (hasMaxH)
                    {
                        height = maxHeight;
                    }
                }
                else
                {
                    var sx = hasMaxW ? maxWidth / width : double.NaN;
                    var sy = hasMaxH ? maxHeight / height : double.NaN;
                    double factor;
                    if (!hasMaxW)
                    {
                        factor = sy;
                    }
                    else if (!hasMaxH)
                    {
                        factor = sx;
                    }
                    else
                    {
                        // Cover fills the whole space; the other modes fit inside it.
                        factor = fillMode == SvgFillMode.Cover ? Math.Max(sx, sy) : Math.Min(sx, sy);
                    }
                    width *= factor;
                    height *= factor;
                }
            }
            return Tuple.Create(width, height);
        }
    }
}
