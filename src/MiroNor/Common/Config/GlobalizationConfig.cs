using System;
using System.Globalization;
using MiroNor.Common.Extensions;
using static MiroNor.Common.Reflection.ObjectBuilder;

namespace MiroNor.Common.Config
{
    /// <summary>
    /// Represents a configuration for globalization settings.
    /// </summary>
    public sealed class GlobalizationConfig
    {
        /// <summary>
        /// Gets or sets the default language.
        /// </summary>
        public Maybe<string> DefaultLanguage { get; set; }

        /// <summary>
        /// Gets or sets the default time zone.
        /// </summary>
        public Maybe<string> DefaultTimeZone { get; set; }
        
        /// <summary>
        /// The culture of <see cref="DefaultLanguage" /> or the current UI culture.
        /// </summary>
        [Ignore]
        public CultureInfo DefaultLanguageValue => DefaultLanguage.Select(CultureInfo.GetCultureInfo).OrElse(CultureInfo.CurrentUICulture) ?? CultureInfo.CurrentUICulture;

        /// <summary>
        /// The time zone of <see cref="DefaultTimeZone" /> or UTC.
        /// </summary>
        [Ignore]
        public TimeZoneInfo DefaultTimeZoneValue => DefaultTimeZone.Select(t => t.GetTimeZoneInfo()).OrElse(TimeZoneInfo.Utc);
    }
}
