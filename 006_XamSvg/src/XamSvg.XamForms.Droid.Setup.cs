using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XamSvg.XamForms;
using Setup = XamSvg.XamForms.Droid.Setup;
using SvgImageRenderer = XamSvg.XamForms.Droid.SvgImageRenderer;

[assembly: Dependency(typeof(Setup))]
[assembly: ExportRenderer(typeof(SvgImage), typeof(SvgImageRenderer))]
