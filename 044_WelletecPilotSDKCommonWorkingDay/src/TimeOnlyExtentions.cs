/*
 * Converts the hour and minute of a TimeOnly into a TimeSpan with zero seconds.
 */
using System;

namespace Welletec.Pilot.SDK.Common.WorkingDaysCalendar
{
    public static class TimeOnlyExtentions
    {
        public static TimeSpan AsTimeSpan(this TimeOnly timeOnly)
        {
            return new TimeSpan(timeOnly.Hour, timeOnly.Minute, 0);
        }
    }
}
