using System;

namespace DranoZo.Droid.DependencyServices
{
    /// <summary>
    /// A platform culture tag split into its parts: "en-ES" gives the language code "en".
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            if (string.IsNullOrEmpty(platformCultureString))
                throw new ArgumentException("Expected culture identifier", nameof(platformCultureString));
            LanguageCode = platformCultureString.Split('-')[0];
        }

        public string LanguageCode { get; }
    }
}
