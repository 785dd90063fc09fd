/*
 * Holds an Android Color set from a packed ARGB uint.
 */
using Android.Graphics;
using XamSvg.Shared.Cross;

namespace XamSvg
{
	public class AndroidColor : IColor
	{
		public Color Color;

		public void SetColor(uint argb) => Color = new Color((int)argb);
	}
}
