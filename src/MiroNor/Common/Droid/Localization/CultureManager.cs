using System;
using System.Globalization;
using System.Threading;
using Java.Util;
using MiroNor.Common.Localization;

namespace MiroNor.Common.Droid.Localization
{
    /// <summary>
    /// Respresents a localization mechanism compabitble with Android.
    /// </summary>
    public class CultureManager : ICultureManager
    {
        /// <summary>
        /// Sets the globalization and localization of all threads. 
        /// </summary>
        /// <param name="defaultNetLanguage">The default language as a two-letter language identifier defined in ISO 639-1 web standard.</param>
        public void SetCulture(string defaultNetLanguage = null)
        {
            // Null, empty or whitespace falls back to "en". This value is only a fallback, because
            // GetCurrentCultureInfo prefers the device locale whenever Locale.Default is set.
            if (string.IsNullOrWhiteSpace(defaultNetLanguage))
            {
                defaultNetLanguage = "en";
            }

            SetCulture(GetCurrentCultureInfo(defaultNetLanguage));
        }

        /// <summary>
        /// Sets the globalization and localization of all threads. 
        /// </summary>
        /// <param name="cultureInfo">The culture information.</param>
        /// <exception cref="ArgumentNullException">Thrown when any condition is met.
        /// 1. <paramref name="cultureInfo"/> is <see langword="null" /></exception>
        public void SetCulture(CultureInfo cultureInfo)
        {
            // Sets the current thread's culture and the process-wide defaults used by threads that
            // have not set their own.
            CultureInfo.CurrentCulture = cultureInfo;
            CultureInfo.CurrentUICulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        /// <inheritdoc cref="ICultureManager" />
        /// <summary>
        /// Gets the <see cref="CultureInfo" /> of this system.
        /// </summary>
        /// <param name="defaultNetLanguage">The default language as a two-letter language identifier defined in ISO 639-1 web standard.</param>
        /// <returns>The <see cref="CultureInfo" />.</returns>
        public CultureInfo GetCurrentCultureInfo(string defaultNetLanguage = null)
        {
            var language = defaultNetLanguage;

            if (Locale.Default != null)
            {
                // Java's Locale.toString joins parts with '_', for example "en_US", while .NET
                // expects "en-US".
                language = AndroidToDotnetLanguage(Locale.Default.ToString().Replace("_", "-"));
            }

            return GetCultureInfo(language, defaultNetLanguage);
        }

        /// <inheritdoc cref="ICultureManager" />
        /// <summary>
        /// Gets the <see cref="CultureInfo" /> by a given language.
        /// </summary>
        /// <param name="language">The language must match any of the .NET languages supported by this platform.</param>
        /// <param name="defaultNetLanguage">The default language as a two-letter language identifier defined in ISO 639-1 web standard.</param>
        /// <returns>The <see cref="CultureInfo"/>.</returns>
        public CultureInfo GetCultureInfo(string language, string defaultNetLanguage = null)
        {
            // The mapping runs again here so direct callers get the same substitutions. A second
            // pass leaves an already mapped value unchanged, because none of the outputs is also a
            // case key.
            var dotnetLanguage = !string.IsNullOrWhiteSpace(language) ?
                AndroidToDotnetLanguage(language) :
                !string.IsNullOrWhiteSpace(defaultNetLanguage) ? 
                    defaultNetLanguage : 
                    "en";

            // There are three attempts: the full name, then the PlatformCulture fallback, then
            // defaultNetLanguage or "en". The last attempt is not caught, so an unknown
            // defaultNetLanguage throws CultureNotFoundException.
            try
            {
                return new CultureInfo(dotnetLanguage);
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    return new CultureInfo(ToDotnetFallbackLanguage(new PlatformCulture(dotnetLanguage)));
                }
                catch (CultureNotFoundException)
                {
                    return new CultureInfo(!string.IsNullOrWhiteSpace(defaultNetLanguage) ? defaultNetLanguage : "en");
                }
            }
        }

        /// <summary>
        /// Transforms a <paramref name="androidLanguage"/> to .NET language.
        /// </summary>
        /// <param name="androidLanguage">The Android's language.</param>
        /// <returns>The .NET transformed language.</returns>
        static string AndroidToDotnetLanguage(string androidLanguage)
        {
            string dotnetLanguage = androidLanguage;

            // Only exact, case-sensitive matches are mapped; any other value passes through
            // unchanged. Java reports Indonesian with the legacy code "in", which .NET names "id".
            switch (androidLanguage)
            {
                case "ms-BN":
                case "ms-MY":
                case "ms-SG":
                    dotnetLanguage = "ms";
                    break;

                case "in-ID":
                    dotnetLanguage = "id-ID";
                    break;

                case "gsw-CH":
                    dotnetLanguage = "de-CH";
                    break;
            }

            return dotnetLanguage;
        }

        /// <summary>
        /// Transforms a <paramref name="platCulture"/> to .NET language.
        /// </summary>
        /// <param name="platCulture">The platform culture.</param>
        /// <returns>The .NET transformed language.</returns>
        /// <remarks>
        /// NOTE: this is a temporary workaround until localization files on Android
        /// cover the full set of Windows languages.
        /// </remarks>
        private static string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            var dotnetLanguage = platCulture.LanguageCode;

            // Only the language code is used, so region information is dropped. "gsw" becomes
            // "de-CH", and any other code is returned as is.
            switch (platCulture.LanguageCode)
            {
                case "gsw":
                    dotnetLanguage = "de-CH"; // best kludge, take German from Switzerland
                    break;
            }

            return dotnetLanguage;
        }
    }
}
