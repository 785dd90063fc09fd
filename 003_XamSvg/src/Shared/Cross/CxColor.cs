using System;
using System.Globalization;

namespace XamSvg.Shared.Cross
{
    /// <summary>
    /// A platform-free colour held as one ARGB number (alpha in the top byte).
    /// </summary>
    public struct CxColor : IEquatable<CxColor>
    {
        private readonly uint argb;

        private CxColor(uint argb)
        {
            this.argb = argb;
        }

        /// <summary>
        /// Makes a platform colour object; set by each platform's setup (Setup.InitSvgLib).
        /// </summary>
        public static Func<IColor> CreateColor { get; set; }

        /// <summary>
        /// Reads an HTML hex colour, with or without a leading '#': RGB, ARGB, RRGGBB or
        /// AARRGGBB. Without alpha digits the colour is opaque.
        /// </summary>
        public static CxColor FromHtml(string html)
        {
            var hex = (html ?? string.Empty).Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                // Short forms double each digit: "F0A" is "FF00AA".
                var wide = string.Empty;
                foreach (var c in hex)
                {
                    wide += new string(c, 2);
                }
                hex = wide;
            }
            if ((hex.Length != 6 && hex.Length != 8)
                || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value))
            {
                throw new FormatException($"Not an HTML colour: \"{html}\"");
            }
            return new CxColor(hex.Length == 6 ? 0xFF000000u | value : value);
        }

        public static explicit operator uint(CxColor color) => color.argb;

        public static explicit operator CxColor(uint argb) => new CxColor(argb);

        public bool Equals(CxColor other) => argb == other.argb;

        public override bool Equals(object obj) => obj is CxColor other && Equals(other);

        public override int GetHashCode() => (int)argb;

        public override string ToString() => "#" + argb.ToString("X8", CultureInfo.InvariantCulture);
    }
}
