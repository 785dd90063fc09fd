namespace XamSvg.Shared.Cross
{
    /// <summary>
    /// A platform colour that takes its value from an ARGB number; each platform's setup gives
    /// <see cref="CxColor.CreateColor"/> a factory for its own kind.
    /// </summary>
    public interface IColor
    {
        void SetColor(uint argb);
    }
}
