/*
 * Data classes that pair an object's id, creation time and type id with either a work calendar or
 * a calendar exception schedule.
 */
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using System;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public class ScheduleObject : IScheduleObject
    {
        public Guid ObjectId { get; set; }
        public DateTime Created { get; set; }
        public int TypeId { get; set; }
    }

    public class WorkCalendarObject : ScheduleObject, IWorkCalendarObject
    {
        public WorkCalendar Schedule { get; set; }
        public bool IsWorkingDay(DayOfWeek dayOfWeek)
        {
            // Whether a weekday is worked follows from that weekday's hours in the schedule.
            return Schedule.Weekdays.GetWorkingHours(dayOfWeek).IsWorkingDay();
        }
    }

    public class WorkCalendarExceptionObject : ScheduleObject, IWorkCalendarExceptionObject
    {
        public WorkCalendarException Schedule { get; set; }
    }
}
