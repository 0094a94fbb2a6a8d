/*
 * Schedule object whose schedule is a work calendar exception.
 */
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public interface IWorkCalendarExceptionObject: IScheduleObject
    {
        WorkCalendarException Schedule { get; }
    }
}
