/*
 * Contracts for reading a person's or org unit's calendar on a given date. Each day exposes its
 * work calendars and exception schedules, each paired with an object Guid, plus a flat list of
 * working hours. The service also raises OnChanged with CalendarChangedEventArgs.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Common.WorkingDaysCalendar
{
    public interface IWorkCalendarObject
    {
        Guid ObjectId { get; }

        WorkCalendar Schedule { get; }
    }

    public interface IWorkCalendarExceptionObject
    {
        Guid ObjectId { get; }

        WorkCalendarException Schedule { get; }
    }
    public interface ICalendarDay
    {
        IReadOnlyList<IWorkCalendarObject> WorkCalendars { get; }

        IReadOnlyList<IWorkCalendarExceptionObject> WorkCalendarExceptions { get; }

        IReadOnlyList<WorkingHours> WorkingHours { get; }
    }

    public interface IWorkingCalendarService
    {
        System.Threading.Tasks.Task<ICalendarDay> GetPersonCalendarDayAsync(int personId, DateTime date);

        System.Threading.Tasks.Task<ICalendarDay> GetOrgUnitCalendarDayAsync(int orgunitId, DateTime date);

        event EventHandler<CalendarChangedEventArgs> OnChanged;
    }
}
