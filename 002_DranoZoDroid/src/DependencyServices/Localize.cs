using System;
using System.Globalization;
using System.Threading;
using Java.Util;
using DranoZo.DependencyServices;
using DranoZo.Droid.DependencyServices;
using DranoZo.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Localize))]
namespace DranoZo.Droid.DependencyServices
{
	public class Localize : ILocalize
	{
		#region ILocalize implementation
		/// <summary>
		/// Sets only the calling thread's cultures, so other threads keep their own.
		/// </summary>
		public void SetLocale(CultureInfo ci)
		{
			Thread.CurrentThread.CurrentCulture = ci;
			Thread.CurrentThread.CurrentUICulture = ci;
		}

		public CultureInfo GetCurrentCultureInfo()
		{
			Java.Util.Locale androidLocale = Java.Util.Locale.Default;
			// Android writes locales as "en_US" while .NET expects "en-US", so the underscore is
			// swapped before mapping.
			var netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));
            try
			{
				return new CultureInfo(netLanguage);
			}
			catch (CultureNotFoundException)
			{
				// Android locale not valid .NET culture (eg. "en-ES" : English in Spain)
				// fallback to first characters, in this case "en"
				try
				{
					// Catches the second failure too, so English stays the final fallback, e.g.
					// "xx-YY" ends at "en".
					var platCultureFallback = new PlatformCulture(netLanguage);
					string fallback = ToDotnetFallbackLanguage(platCultureFallback);
					return new CultureInfo(fallback);
				}
				catch (CultureNotFoundException)
				{
					// Android language not valid .NET culture, falling back to English
					return new CultureInfo("en");
				}
			}
		}
		#endregion
		#region Conversions

		string AndroidToDotnetLanguage(string androidLanguage)
		{
			var netLanguage = androidLanguage;
			//certain languages need to be converted to CultureInfo equivalent
			switch (androidLanguage)
			{
				// Malaysian and Singapore (Bahasa)
				case "ms-BN":   
				case "ms-MY":
				case "ms-SG":
					// .NET has no culture for these regional tags, so all three share the plain
					// language.
					netLanguage = "ms";
					break;
				// Indonesian (Bahasa)
				case "in-ID":
					// Android still reports Indonesian with the old "in" code; .NET needs "id".
					netLanguage = "id-ID";
					break;
				case "gsw-CH":  // Switzerland
					netLanguage = "de-CH";      // German (Switzerland)
					break;
			}
			return netLanguage;
		}

		string ToDotnetFallbackLanguage(PlatformCulture platCulture)
		{
			// Only the language part is kept, e.g. "en-ES" falls back to "en".
			var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);
			string platCult = platCulture.LanguageCode;

			switch (platCult)
			{
				// Swiss German has no .NET culture of its own, so it becomes German (Switzerland).
				case "gsw":
					netLanguage = "de-CH";
					break;
			}
			return netLanguage;
		}
		#endregion
	}
}
