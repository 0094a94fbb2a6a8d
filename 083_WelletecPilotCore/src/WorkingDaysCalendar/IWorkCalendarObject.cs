/*
 * Schedule object holding a work calendar and telling whether a weekday is a working day.
 */
using System;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public interface IWorkCalendarObject: IScheduleObject
    {
        WorkCalendar Schedule { get; }
        bool IsWorkingDay(DayOfWeek dayOfWeek);
    }
}
