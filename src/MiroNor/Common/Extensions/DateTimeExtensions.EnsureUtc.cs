/*
 * Helpers for DateTime values: display formatting in local time, and normalising Kind to UTC,
 * including a nullable overload.
 */
using System;
using MiroNor.Common.Annotations;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Extensions
{
    public static partial class DateTimeExtensions
    {
        private const string ShortFormat = "HH:mm:ss";
        private const string FullFormat = "dd-MM-yyyy HH:mm:ss";

        /// <summary>
        /// Uses the short time-only format when the value falls on today's local date. Otherwise it
        /// uses the full date-and-time format. Blank format arguments fall back to the defaults.
        /// </summary>
        public static string ToLocalTimeWithFormat(this DateTime dateTime, [NotNull] IClock clock, string shortFormat = null, string fullFormat = null)
        {
            string full = string.IsNullOrWhiteSpace(fullFormat) ? FullFormat : fullFormat;
            // MinValue is formatted as is, without converting it to local time first.
            if (dateTime == DateTime.MinValue)
                return dateTime.ToString(full);

            // The clock decides what "today" is. With the defaults, a value at 14:05 local on the
            // clock's local date shows "14:05:00", while one from the day before shows "dd-MM-yyyy
            // 14:05:00".
            if (dateTime.ToLocalTime().Date == clock.UtcNow.ToLocalTime().Date)
                return dateTime.ToLocalTime().ToString(string.IsNullOrWhiteSpace(shortFormat) ? ShortFormat : shortFormat);

            return dateTime.ToLocalTime().ToString(full);
        }

        public static DateTime EnsureUtc(this DateTime @this)
        {
            switch (@this.Kind)
            {
                case DateTimeKind.Unspecified:
                    // Unspecified ticks are relabelled as UTC without shifting. For example, 10:00
                    // Unspecified becomes 10:00 UTC.
                    return new DateTime(@this.Ticks, DateTimeKind.Utc);
                case DateTimeKind.Utc:
                    return @this;
                case DateTimeKind.Local:
                    return @this.ToUniversalTime();
                default:
                    throw new NotSupportedException($"The provided `{@this.Kind}` is unknown");
            }
        }

        public static DateTime? EnsureUtc(this DateTime? @this)
        {
            if (!@this.HasValue)
                return null;

            return @this.Value.EnsureUtc();
        }
    }
}
