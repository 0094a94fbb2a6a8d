using System;
using System.Threading;

namespace Welletec.Pilot.Core
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// MaxValue is returned as is, so a sentinel is not shifted by the time zone offset.
        /// </summary>
        public static DateTime ToUniversalDateTime(this DateTime dateTime)
        {
            if (dateTime == DateTime.MaxValue)
                return dateTime;
            if (dateTime.Kind != DateTimeKind.Utc)
                return dateTime.ToUniversalTime();
            return dateTime;
        }

        /// <summary>
        /// Uses the current thread culture's first day; with Monday first, a Sunday steps back 6
        /// days. The time part is dropped.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime dt)
        {
            var dayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            var daysSinceWeekStart = (int) dt.DayOfWeek - (int) dayOfWeek;
            if (daysSinceWeekStart < 0)
            {
                daysSinceWeekStart += 7;
            }
            return dt.AddDays(-1 * daysSinceWeekStart).Date;
        }

        /// <summary>
        /// Reads the wall clock of dateTime as a time in the given time zone (see
        /// TimeZoneHandler.ShiftToTimeZone); an empty or unknown zone leaves it as it is.
        /// </summary>
        public static DateTime ShiftToTimeZone(this DateTime dateTime, string timezoneId)
        {
            return TimeZoneHandler.ShiftToTimeZone(dateTime, timezoneId);
        }
    }
}
