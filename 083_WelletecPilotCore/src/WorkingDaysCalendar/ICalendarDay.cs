/*
 * One day's calendar: the applicable work calendars and exceptions, plus working hours, all as
 * read-only lists.
 */
using System.Collections.Generic;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public interface ICalendarDay
    {
        IReadOnlyList<IWorkCalendarObject> WorkCalendars { get; }
        IReadOnlyList<IWorkCalendarExceptionObject> WorkCalendarExceptions { get; }
        IReadOnlyList<WorkingHours> WorkingHours { get; }
    }
}
