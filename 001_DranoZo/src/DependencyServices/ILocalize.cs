/*
 * Platform contract that reads the current culture and applies a new locale.
 */
using System.Globalization;

namespace DranoZo.DependencyServices
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
