/*
 * Registers SvgImageRenderer as the Forms renderer for SvgImage once, from the static constructor;
 * calling the empty Warmup method is enough to make that constructor run.
 */
using Xamarin.Forms.Internals;
using XamSvg.XamForms;
using XamSvg.XamForms.Droid;

namespace SvgRegistration
{
    internal static class RendererRegistration
    {
        static RendererRegistration()
        {
            RegisterRenderers();
        }

        public static void Warmup()
        {
        }

        internal static void RegisterRenderers()
        {
            Registrar.Registered.Register(typeof(SvgImage), typeof(SvgImageRenderer));
        }
    }
}
