/*
 * Builds ISvgColorMapper objects that recolor CxColor values, either from a delegate or from a
 * lookup table. FromString parses text into a string dictionary, the string FromDic turns it into
 * colors through CxColor.FromHtml, and every dictionary path ends in a table keyed by the colors'
 * uint form. The table-based mapper returns colors that are not in the table unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XamSvg
{
    public static class SvgColorMapperFactory
    {
        public static ISvgColorMapper FromFunc(Func<Shared.Cross.CxColor, Shared.Cross.CxColor> mapper)
        {
            return new FuncBasedColorMapper(mapper);
        }

        public static ISvgColorMapper FromDic(Dictionary<Shared.Cross.CxColor, Shared.Cross.CxColor> mapper)
        {
            return new DicBasedColorMapper(mapper);
        }

        public static ISvgColorMapper FromDic(Dictionary<string, string> mapperHtml)
        {
            var mapperColor = mapperHtml
                .Select(pair => new KeyValuePair<Shared.Cross.CxColor, Shared.Cross.CxColor>(
                    Shared.Cross.CxColor.FromHtml(pair.Key),
                    Shared.Cross.CxColor.FromHtml(pair.Value)))
                .ToDictionary(kp => kp.Key, kp => kp.Value);
            return new DicBasedColorMapper(mapperColor);
        }

        /// <summary>
        /// The string mapper must have the format: "FFFFFF=#00FF00;000000=#FF0000"
        /// </summary>
        public static ISvgColorMapper FromString(string sMapping)
        {
            // Null, empty or whitespace input yields null rather than a mapper, so callers must
            // handle having no mapper.
            if (string.IsNullOrWhiteSpace(sMapping))
            {
                return null;
            }

            // Example: "FFFFFF=#00FF00; 000000 = #FF0000;" is split on ';' with empty entries
            // dropped, and each group is split at its first '=' only. Groups without '=' are
            // skipped, then spaces and leading '#' are trimmed, giving {FFFFFF: 00FF00, 000000:
            // FF0000}. A repeated key makes ToDictionary throw.
            var mapperDic = sMapping
                .Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(colorGroup => new { colorGroup, colorPair = colorGroup.Split(new char[] { '=' }, 2) })
                .Where(a => a.colorPair.Length == 2)
                .Select(a => a.colorPair)
                .ToDictionary(cp => cp[0].Trim().TrimStart('#'), cp => cp[1].Trim().TrimStart('#'));
            return FromDic(mapperDic);
        }

        private class FuncBasedColorMapper : ISvgColorMapper
        {
            private readonly Func<Shared.Cross.CxColor, Shared.Cross.CxColor> mapper;

            public FuncBasedColorMapper(Func<Shared.Cross.CxColor, Shared.Cross.CxColor> mapper)
            {
                this.mapper = mapper;
            }

            public Shared.Cross.CxColor MapColor(Shared.Cross.CxColor c)
            {
                return this.mapper(c);
            }
        }

        private class DicBasedColorMapper : ISvgColorMapper
        {
            private readonly Dictionary<uint, uint> mapper;

            public DicBasedColorMapper(Dictionary<Shared.Cross.CxColor, Shared.Cross.CxColor> mapperColor)
            {
                // Keys and values are stored as their uint conversion, so a lookup compares packed
                // color values.
                this.mapper = mapperColor
                    .ToDictionary(kp => (uint)kp.Key, kp => (uint)kp.Value);
            }

            public Shared.Cross.CxColor MapColor(Shared.Cross.CxColor c)
            {
                if (this.mapper.TryGetValue((uint)c, out var mapTo))
                {
                    return (Shared.Cross.CxColor)mapTo;
                }
                else
                {
                    return c;
                }
            }
        }
    }
}
