/*
 * Wraps the core working-calendar day data in classes that implement the SDK calendar interfaces,
 * so extensions receive SDK types. CalendarDay.Create builds a day by wrapping each calendar and
 * calendar exception of the core day with the two object classes here, and takes the working hours
 * as they are. The calendar and exception lists are built once by ToList, so they do not follow
 * later changes to the source sequences.
 */
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using System;
using System.Collections.Generic;
using System.Linq;
using SdkScheduleException = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.WorkCalendarException;
using SdkCalendarDay = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.ICalendarDay;
using SdkExceptionObject = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.IWorkCalendarExceptionObject;
using SdkSchedule = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.WorkCalendar;
using SdkScheduleObject = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.IWorkCalendarObject;
using SdkWeekDay = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.WeekDay;

namespace Welletec.Pilot.Server.Extensions.Export
{
    class WorkCalendarObject : SdkScheduleObject
    {
        public static WorkCalendarObject Create(Welletec.Pilot.Core.WorkingDaysCalendar.IWorkCalendarObject calendarObject)
        {
            // ObjectId and Schedule are assigned from the source as they are, with no conversion.
            return new WorkCalendarObject
            {
                ObjectId = calendarObject.ObjectId,
                Schedule = calendarObject.Schedule,
            };
        }

        public Guid ObjectId { get; set; }
        public SdkSchedule Schedule { get; set; }
    }

    class WorkCalendarExceptionObject : SdkExceptionObject
    {
        public static WorkCalendarExceptionObject Create(Welletec.Pilot.Core.WorkingDaysCalendar.IWorkCalendarExceptionObject calendarExpObject)
        {
            return new WorkCalendarExceptionObject
            {
                ObjectId = calendarExpObject.ObjectId,
                Schedule = calendarExpObject.Schedule
            };
        }

        public Guid ObjectId { get; set; }
        public WorkCalendarException Schedule { get; set; }
    }

    class CalendarDay : SdkCalendarDay
    {
        public static CalendarDay Create(Welletec.Pilot.Core.WorkingDaysCalendar.ICalendarDay calendarDay)
        {
            return new CalendarDay
            {
                WorkCalendars = calendarDay.WorkCalendars.Select(x => WorkCalendarObject.Create(x)).ToList(),
                WorkCalendarExceptions = calendarDay.WorkCalendarExceptions.Select(x => WorkCalendarExceptionObject.Create(x)).ToList(),
                WorkingHours = calendarDay.WorkingHours
            };
        }

        public IReadOnlyList<SdkScheduleObject> WorkCalendars { get; set; }
        public IReadOnlyList<SdkExceptionObject> WorkCalendarExceptions { get; set; }
        public IReadOnlyList<WorkingHours> WorkingHours { get; set; }

    }
}
