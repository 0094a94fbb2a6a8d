using System;
using System.Globalization;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    /// <summary>
    /// The first and last moment of a date range a search expression asks for, in local time.
    /// </summary>
    public class DatesRangeLimits
    {
        public DatesRangeLimits(DateTime from, DateTime to)
        {
            From = from;
            To = to;
        }

        public DateTime From { get; }

        public DateTime To { get; }

        public DateTime FromUtc => From.ToUniversalTime();

        public DateTime ToUtc => To.ToUniversalTime();

        /// <summary>
        /// The period a named date (today, last week, ...) stands for; the token's id holds the
        /// name, else its value.
        /// </summary>
        public static DatesRangeLimits GetRangeLimits(DateTextArgumentToken token)
        {
            var name = token.Id ?? token.Value;
            var today = DateTime.Today;
            var firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            var weekStart = today.AddDays(-(((int)today.DayOfWeek - (int)firstDayOfWeek + 7) % 7));
            var monthStart = new DateTime(today.Year, today.Month, 1);
            var yearStart = new DateTime(today.Year, 1, 1);

            if (name == DateTextArgumentToken.Today)
                return Period(today, today.AddDays(1));
            if (name == DateTextArgumentToken.Yesterday)
                return Period(today.AddDays(-1), today);
            if (name == DateTextArgumentToken.ThisWeek)
                return Period(weekStart, weekStart.AddDays(7));
            if (name == DateTextArgumentToken.LastWeek)
                return Period(weekStart.AddDays(-7), weekStart);
            if (name == DateTextArgumentToken.ThisMonth)
                return Period(monthStart, monthStart.AddMonths(1));
            if (name == DateTextArgumentToken.LastMonth)
                return Period(monthStart.AddMonths(-1), monthStart);
            if (name == DateTextArgumentToken.ThisYear)
                return Period(yearStart, yearStart.AddYears(1));
            if (name == DateTextArgumentToken.LastYear)
                return Period(yearStart.AddYears(-1), yearStart);

            throw new ArgumentException($"Unknown date period '{name}'.", nameof(token));
        }

        /// <summary>
        /// Everything after the range.
        /// </summary>
        public static DatesRangeLimits GreaterThanRange(DatesRangeLimits range)
        {
            return new DatesRangeLimits(range.To, DateTime.MaxValue);
        }

        /// <summary>
        /// Everything before the range.
        /// </summary>
        public static DatesRangeLimits LessThanRange(DatesRangeLimits range)
        {
            return new DatesRangeLimits(DateTime.MinValue, range.From);
        }

        private static DatesRangeLimits Period(DateTime start, DateTime nextStart)
        {
            return new DatesRangeLimits(start, nextStart.AddTicks(-1));
        }
    }
}
