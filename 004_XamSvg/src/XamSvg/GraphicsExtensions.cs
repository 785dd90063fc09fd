using Android.Graphics;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;
using System.Drawing;
using Color = Android.Graphics.Color;

namespace XamSvg
{
	/// <summary>Extension class for Android that supports Color conversion to Android library and size scaling.</summary>
	public static class GraphicsExtensions
	{
		/// <summary>converts a uint to Android.Graphics.Color</summary>
		public static Color Color(this uint cxColor) => new Color((int)cxColor);
		/// <summary>
		/// Scales in double precision through DimensionExtensions.Scale. The adjusted width and
		/// height are written back into size, and the tuple that call returns becomes the result.
		/// </summary>
		public static SizeF Scale(ref SizeF size, float fillWidthPixels, float fillHeightPixels, SvgFillMode fillMode)
		{
			var width = (double)size.Width;
			var height = (double)size.Height;
			var returned = DimensionExtensions.Scale(ref width, ref height, fillWidthPixels, fillHeightPixels, fillMode);
			size.Width = (float)width;
			size.Height = (float)height;
			return new SizeF((float)returned.Item1, (float)returned.Item2);
		}
	}
}
