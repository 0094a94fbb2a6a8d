/*
 * Picks the working-hours list for a DayOfWeek from a Weekdays object by matching names, so Sunday
 * maps to Sun even though DayOfWeek numbers Sunday as 0.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Common.WorkingDaysCalendar
{
    public static class WeekdaysExtensions
    {
        public static List<WorkingHours> GetWorkingHours(this Weekdays weekdays, DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    return weekdays.Mon;
                case DayOfWeek.Tuesday:
                    return weekdays.Tue;
                case DayOfWeek.Wednesday:
                    return weekdays.Wed;
                case DayOfWeek.Thursday:
                    return weekdays.Thur;
                case DayOfWeek.Friday:
                    return weekdays.Fri;
                case DayOfWeek.Saturday:
                    return weekdays.Sat;
                case DayOfWeek.Sunday:
                    return weekdays.Sun;
                // Reached only for values outside the seven named DayOfWeek members; callers get
                // null here, just as they do when that day's list was never set.
                default:
                    return null;
            }
        }
    }
}
