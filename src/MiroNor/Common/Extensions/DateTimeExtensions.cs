using System;
using System.Globalization;


namespace MiroNor.Common.Extensions
{
    public static partial class DateTimeExtensions
    {
        static readonly DateTime UnixEpochDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static int DaysInMonth(this DateTime dateTime)
        {
            return DateTime.DaysInMonth(dateTime.Year, dateTime.Month);
        }

        public static DateTime SetDay(this DateTime dateTime, int day)
        {
            var daysInMonth = DaysInMonth(dateTime);

            if (1 > day || day > daysInMonth)
            {
                throw new ArgumentOutOfRangeException(nameof(day), "Day should be at least 1 and at most " + daysInMonth + ".");
            }

            // Moving by the day difference keeps the time of day; day 31 requested from the 10th
            // adds 21 days.
            return dateTime.AddDays(day - dateTime.Day);
        }

        public static DateTime SetDaySafe(this DateTime dateTime, int day)
        {
            // Out-of-range days are clamped instead of thrown, e.g. 0 becomes 1 and 31 in a 30-day
            // month becomes 30.
            day = Math.Max(1, day);
            day = Math.Min(day, DaysInMonth(dateTime));

            return SetDay(dateTime, day);
        }

        public static DateTime SetMonth(this DateTime dateTime, int month)
        {
            if (1 > month || month > 12)
            {
                throw new ArgumentOutOfRangeException(nameof(month), "Month should be at least 1 and at most 12.");
            }

            // AddMonths shortens the day when the target month is shorter, so day 31 moved to a
            // 30-day month lands on day 30.
            return dateTime.AddMonths(month - dateTime.Month);
        }

        public static DateTime FirstDayOfWeek(this DateTime dateTime)
        {
            // With Monday as first day (1) and a Sunday (0) this is 1, so the next branch goes
            // back 6 days.
            var daysToSubtract = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek - (int)dateTime.DayOfWeek;

            // There is no change, we're already at the first day of the week.
            if (daysToSubtract == 0)
            {
                return dateTime;
            }

            // The first day of the week falls before the current date but is displayed after
            // so increase the number of days to subtract by the length of a week to get the correct date.
            if (daysToSubtract > 0)
            {
                return dateTime.AddDays(0 - (7 - daysToSubtract));
            }

            // The first day of the week occurs before the current date
            // simply subtract the number of days until the first day of the week.
            return dateTime.AddDays(daysToSubtract);
        }

        public static int WeekOfYear(this DateTime dateTime)
        {
            var ci = CultureInfo.CurrentCulture;
            var firstDay = ci.DateTimeFormat.FirstDayOfWeek;
            var dayOfWeek = dateTime.DayOfWeek;

            if (dayOfWeek >= firstDay && dayOfWeek <= firstDay + 2) // If day is first day of week or in the two days following it, move to middle of the week.
            {
                dateTime = dateTime.AddDays(3);
            }

            return ci.Calendar.GetWeekOfYear(dateTime, CalendarWeekRule.FirstFourDayWeek, ci.DateTimeFormat.FirstDayOfWeek);
        }

        public static DateTime FirstDayOfFirstWeek(this DateTime dateTime)
        {
            // Under the four-day week rule January 4 always lies in week 1, so the start of its
            // week is the start of the year's first week.
            return new DateTime(dateTime.Year, 1, 4).FirstDayOfWeek();
        }

        public static DateTime LastDayOfLastWeek(this DateTime dateTime)
        {
            // The day before next year's first week is the last day of this year's last week.
            return new DateTime(dateTime.Year + 1, 1, 4).FirstDayOfWeek().AddDays(-1);
        }

        public static DateTime LastDayOfMonth(this DateTime dateTime)
        {
            return dateTime.SetDay(dateTime.DaysInMonth());
        }

        public static DateTime FromUnixTimestamp(double timestamp)
        {
            // The result has Utc kind; fractional seconds are kept.
            return UnixEpochDateTime.AddSeconds(timestamp);
        }

        public static long ToUnixTimestamp(this DateTime date)
        {
            TimeSpan diff = date.ToUniversalTime() - UnixEpochDateTime;
            // Unspecified values are treated as local by ToUniversalTime, and the cast truncates
            // toward zero, so 1.9 s gives 1 and -1.5 s gives -1.
            return (long)diff.TotalSeconds;
        }
    }
}
