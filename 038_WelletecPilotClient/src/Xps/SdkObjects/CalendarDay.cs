/*
 * Converts a core working-days calendar day into the SDK ICalendarDay form, passing each work
 * calendar and calendar exception through the Create converters of WorkCalendarObject and
 * WorkCalendarExceptionObject.
 */
using System.Collections.Generic;
using System.Linq;
using SdkDomain = Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using CalendarDomain = Welletec.Pilot.Core.WorkingDaysCalendar;

namespace Welletec.Pilot.Client.Xps.SdkObjects
{

    internal class CalendarDay : SdkDomain.ICalendarDay
    {
        public static CalendarDay Create(CalendarDomain.ICalendarDay calendarDay)
        {
            var calendar = new CalendarDay();
            // A null source list becomes an empty array; on a non-null list the as cast succeeds
            // because IReadOnlyList is covariant over these reference types.
            calendar.WorkCalendars = calendarDay.WorkCalendars?.Select(WorkCalendarObject.Create)?.ToList() as IReadOnlyList<SdkDomain.IWorkCalendarObject> ?? System.Array.Empty<SdkDomain.IWorkCalendarObject>();
            calendar.WorkCalendarExceptions = calendarDay.WorkCalendarExceptions?.Select(WorkCalendarExceptionObject.Create)?.ToList() as IReadOnlyList<SdkDomain.IWorkCalendarExceptionObject> ?? System.Array.Empty<SdkDomain.IWorkCalendarExceptionObject>();
            // WorkingHours is assigned by reference rather than converted, with null likewise
            // replaced by an empty array.
            calendar.WorkingHours = calendarDay.WorkingHours ?? System.Array.Empty<SdkDomain.WorkingHours>();
            return calendar;
        }
        public IReadOnlyList<SdkDomain.IWorkCalendarObject> WorkCalendars { get; set; }
        public IReadOnlyList<SdkDomain.IWorkCalendarExceptionObject> WorkCalendarExceptions { get; set; }
        public IReadOnlyList<SdkDomain.WorkingHours> WorkingHours { get; set; }
    }
}
