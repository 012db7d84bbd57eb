// Stand-in for java.util Calendar and Locale (Mono.Android's Java.Util): a calendar over the system clock in
// milliseconds since 1970 (UTC), and the default locale taken from the current .NET culture.
using System;
using System.Globalization;

namespace Java.Util
{
    /// <summary>The fields of a calendar that <see cref="Calendar.Add"/> can move.</summary>
    public enum CalendarField
    {
        Year = 1,
        Month = 2,
        DayOfMonth = 5,
        Hour = 10,
        HourOfDay = 11,
        Minute = 12,
        Second = 13,
        Millisecond = 14,
    }

    /// <summary>A point in time that can be moved by calendar fields.</summary>
    public class Calendar : Java.Lang.Object
    {
        private DateTime _utc;

        private Calendar(DateTime utc) => _utc = utc;

        /// <summary>A calendar set to the current time.</summary>
        public static Calendar Instance => new Calendar(DateTime.UtcNow);

        /// <summary>The time in milliseconds since 1970-01-01 UTC.</summary>
        public long TimeInMillis
        {
            get => (long)(_utc - DateTime.UnixEpoch).TotalMilliseconds;
            set => _utc = DateTime.UnixEpoch.AddMilliseconds(value);
        }

        public void Add(CalendarField field, int amount)
        {
            _utc = field switch
            {
                CalendarField.Year => _utc.AddYears(amount),
                CalendarField.Month => _utc.AddMonths(amount),
                CalendarField.DayOfMonth => _utc.AddDays(amount),
                CalendarField.Hour or CalendarField.HourOfDay => _utc.AddHours(amount),
                CalendarField.Minute => _utc.AddMinutes(amount),
                CalendarField.Second => _utc.AddSeconds(amount),
                _ => _utc.AddMilliseconds(amount),
            };
        }
    }

    /// <summary>A language and region.</summary>
    public sealed class Locale : Java.Lang.Object
    {
        private readonly CultureInfo _culture;

        private Locale(CultureInfo culture) => _culture = culture;

        /// <summary>The default locale of the device: the current culture.</summary>
        public static Locale Default => new Locale(CultureInfo.CurrentCulture);

        public string Language => _culture.TwoLetterISOLanguageName;

        public string Country => string.IsNullOrEmpty(_culture.Name) || !_culture.Name.Contains('-') ? string.Empty : _culture.Name.Substring(_culture.Name.IndexOf('-') + 1);

        /// <summary>Java form: language, underscore, country (e.g. "en_US").</summary>
        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}
