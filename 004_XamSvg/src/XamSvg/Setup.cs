using Android.Content;
using XamSvg.Shared.Cross;

namespace XamSvg
{
	/// <summary>Platform-specific setup of the SVG library.</summary>
	public static class Setup
	{
		/// <summary>Platform-specific initializer to set the value of CxColor.CreateColor</summary>
		/// <seealso cref="CxColor"/>
		public static void InitSvgLib()
		{
			// The factory is set only when none exists, so one assigned earlier is kept and
			// repeated calls change nothing.
			if (CxColor.CreateColor == null)
				CxColor.CreateColor = () => new AndroidColor();
		}
	}
}
