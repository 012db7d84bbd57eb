/*
 * Fluent conversions from int, long and double counts to TimeSpan, such as 5.Seconds(), through
 * the TimeSpan.From* factories, plus helpers for scaling and microseconds.
 */
using System;

namespace MiroNor.Common.Extensions
{
    public static class TimeSpanExtensions
    {
        #region Days

        public static TimeSpan Days(this int days) => TimeSpan.FromDays(days);

        public static TimeSpan Days(this long days) => TimeSpan.FromDays(days);

        public static TimeSpan Days(this double days) => TimeSpan.FromDays(days);

        #endregion


        #region Hours

        public static TimeSpan Hours(this int hours) => TimeSpan.FromHours(hours);

        public static TimeSpan Hours(this long hours) => TimeSpan.FromHours(hours);

        public static TimeSpan Hours(this double hours) => TimeSpan.FromHours(hours);

        #endregion


        #region Minutes

        public static TimeSpan Minutes(this int minutes) => TimeSpan.FromMinutes(minutes);

        public static TimeSpan Minutes(this long minutes) => TimeSpan.FromMinutes(minutes);

        public static TimeSpan Minutes(this double minutes) => TimeSpan.FromMinutes(minutes);

        #endregion


        #region Seconds

        public static TimeSpan Seconds(this int seconds) => TimeSpan.FromSeconds(seconds);

        public static TimeSpan Seconds(this long seconds) => TimeSpan.FromSeconds(seconds);

        public static TimeSpan Seconds(this double seconds) => TimeSpan.FromSeconds(seconds);

        #endregion


        #region Milliseconds

        public static TimeSpan Milliseconds(this int milliseconds) => TimeSpan.FromMilliseconds(milliseconds);

        public static TimeSpan Milliseconds(this long milliseconds) => TimeSpan.FromMilliseconds(milliseconds);

        public static TimeSpan Milliseconds(this double milliseconds) => TimeSpan.FromMilliseconds(milliseconds);

        #endregion


        /// <summary>
        /// Multiplies ticks in double arithmetic and checks the range before converting back; the
        /// cast drops fractional ticks. For example, 2 s (20,000,000 ticks) times 1.5 gives
        /// 30,000,000 ticks, or 3 s.
        /// </summary>
        public static TimeSpan Times(this TimeSpan timeSpan, double factor)
        {
            // NaN is rejected first because it fails every comparison and would slip past the
            // range check below.
            if (double.IsNaN(factor)) throw new ArgumentException("Factor shouldn't be NaN.", nameof(factor));
            var ticks = timeSpan.Ticks * factor;
            if (ticks < long.MinValue || long.MaxValue < ticks) throw new OverflowException("TimeSpan would become too large.");
            return new TimeSpan((long)ticks);
        }

        /// <summary>
        /// Derived from the double TotalMilliseconds, so 1.5 ms gives 1500.
        /// </summary>
        public static double GetTotalMicroseconds(this TimeSpan timeSpan) => timeSpan.TotalMilliseconds * 1000;
    }
}
