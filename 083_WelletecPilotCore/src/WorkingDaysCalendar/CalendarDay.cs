/*
 * Groups the work calendars, calendar exceptions and working hours that apply to one day.
 */
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using System.Collections.Generic;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public class CalendarDay : ICalendarDay
    {
        public static ICalendarDay Empty
        {
            get
            {
                // Each read builds a new instance with three empty lists, so callers never share
                // one object.
                return new CalendarDay
                {
                    WorkCalendars = new List<IWorkCalendarObject>(), 
                    WorkCalendarExceptions = new List<IWorkCalendarExceptionObject>(),
                    WorkingHours = new List<SDK.Common.WorkingDaysCalendar.WorkingHours>()
                };
            }
        }

        public IReadOnlyList<IWorkCalendarObject> WorkCalendars { get; set; }

        public IReadOnlyList<IWorkCalendarExceptionObject> WorkCalendarExceptions { get; set; }

        public IReadOnlyList<SDK.Common.WorkingDaysCalendar.WorkingHours> WorkingHours { get; set; }
    }
}
