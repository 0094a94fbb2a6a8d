/*
 * Picks the calendar type names from a type list, and turns a day's working hours into start and
 * end timestamps in a given time zone.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using NodaTime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public class CalendarTypeNames
    {
        public string Folder { get;  set; }

        public IList<string> LeafTypes { get; set; }

        public IList<string> GetAllTypes()
        {
            var all = LeafTypes.ToList();
            // The folder type is appended after the leaf types.
            all.Add(Folder);
            return all;
        }
    }

    public class CalendarUtils
    {
        public static CalendarTypeNames GetCalendarTypes(IEnumerable<INType> types)
        {      
            // Every type whose name has the exception prefix becomes a leaf, and the fixed
            // work-schedule type is then added.
            var leafs = types.Where(x => x.Name.StartsWith("calendar_exception_")).Select(x => x.Name).ToList();

            leafs.Add("calendar_work_schedule_9E24");
            return new CalendarTypeNames()
            {
                Folder = "calendar_event_folder_2501",
                LeafTypes = leafs
            };
        }

        public static DateTime StartOfWorkingDay(DateTime timeStamp, ICalendarDay calendarDay, string timezone)
        {
            // Without a calendar the day starts at midnight.
            if (calendarDay == null || !calendarDay.WorkCalendars.Any())
                return timeStamp.Date;
            if (!calendarDay.WorkingHours.IsWorkingDay())
                return timeStamp.Date;
            // The start of the first working-hours range is added to the date, for example 09:00.
            // The result is marked Local and then shifted to the time zone.
            DateTime fullDate = timeStamp.Date + calendarDay.WorkingHours.First().From.AsTimeSpan();
            return TimeZoneHandler.ShiftToTimeZone(DateTime.SpecifyKind(fullDate, DateTimeKind.Local), timezone);
        }

        public static DateTime EndOfWorkingDay(DateTime timeStamp, ICalendarDay calendarDay, string timezone)
        {
            if (calendarDay == null || !calendarDay.WorkCalendars.Any())
                return timeStamp.Date.AddDays(1).AddTicks(-1);
            // A non-working day returns midnight, the same value as StartOfWorkingDay.
            if (!calendarDay.WorkingHours.IsWorkingDay())
                return timeStamp.Date;
            // The end of the last working-hours range is used.
            DateTime fullDate = timeStamp.Date + calendarDay.WorkingHours.Last().To.AsTimeSpan();
            return TimeZoneHandler.ShiftToTimeZone(DateTime.SpecifyKind(fullDate, DateTimeKind.Local), timezone);
        }
    }    
}
