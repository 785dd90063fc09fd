using XamSvg.Shared.Cross;

namespace XamSvg
{
    /// <summary>
    /// Maps each colour read from an SVG to the colour to draw instead.
    /// </summary>
    public interface ISvgColorMapper
    {
        CxColor MapColor(CxColor color);
    }
}
