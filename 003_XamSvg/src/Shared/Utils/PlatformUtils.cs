/*
 * Static holder for one settable scale value, which stays 0 until assigned.
 */
namespace XamSvg.Shared.Utils
{
    public static class PlatformUtils
    {
        public static double IosMainScale { get; set; }
    }
}
