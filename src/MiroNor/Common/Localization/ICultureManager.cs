/*
 * Declares setting and resolving cultures, either by culture object or by language, with an
 * optional fallback language name.
 */
using System.Globalization;

namespace MiroNor.Common.Localization
{
    public interface ICultureManager
    {
        void SetCulture(string defaultNetLanguage = null);

        void SetCulture(CultureInfo cultureInfo);

        CultureInfo GetCurrentCultureInfo(string defaultNetLanguage = null);

        CultureInfo GetCultureInfo(string language, string defaultNetLanguage = null);
    }
}
