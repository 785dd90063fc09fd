/*
 * Exposes the base class's gradient fill as an Android Shader for a given bounding box. The
 * constructor passes style, opacity flag and attributes through unchanged.
 */
namespace Drawing
{
    using Android.Graphics;
    using Android.OS;

    using System.Collections.Generic;
    using XamSvg.Shared.Utils;

    internal class GradientShader : ShaderBase
    {
        private static readonly Shader.TileMode[] TILE_MODES = { Shader.TileMode.Clamp, Shader.TileMode.Mirror, Shader.TileMode.Repeat };

        public GradientShader(string motherStyle, bool isOpacityDefined, Dictionary<string, string> attribs)
            : base(motherStyle, isOpacityDefined, attribs)
        {
        }

        public Shader CreateShader(PclRectangleF boundingBox)
        {
            // The base class builds the shader from the box passed in.
            return GetFillPaint(boundingBox);
        }
    }
}
