/*
 * Calendar cache for one person and org unit. SetData feeds it work calendars and exceptions,
 * Initialized is signalled, and it then returns the calendars and exceptions relevant to a given
 * date; it also takes calendar change notifications.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public interface IPersonalWorkingDaysCalculator: ICalendarChangeSubscriber
    {
        INPerson Person { get; }
        INOrganisationUnit OrgUnit { get; }
        bool IsCached { get; }

        void SetData(WorkCalendarObject calendarObject);
        void SetData(WorkCalendarExceptionObject calendarObject);
        void Initialized();

        IReadOnlyList<IWorkCalendarObject> GetRelevantCalendars(DateTime date);
        IReadOnlyList<IWorkCalendarExceptionObject> GetRelevantExceptions(DateTime date);
    }
}
