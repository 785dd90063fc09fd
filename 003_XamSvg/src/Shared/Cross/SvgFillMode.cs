namespace XamSvg.Shared.Cross
{
    /// <summary>
    /// How a drawing is sized into the space it is given (see DimensionExtensions.Scale).
    /// </summary>
    public enum SvgFillMode
    {
        /// <summary>Keeps the aspect ratio and grows or shrinks to fit inside the space.</summary>
        Stretch = 0,
        /// <summary>Takes the whole space, aspect ratio not kept.</summary>
        Fill = 1,
        /// <summary>Keeps the aspect ratio and fits inside the space, as Stretch.</summary>
        Scale = 2,
        /// <summary>Takes the bounds as they are given.</summary>
        ToBounds = 3,
        /// <summary>Keeps the aspect ratio and covers the whole space (may overshoot it).</summary>
        Cover = 4,
    }
}
