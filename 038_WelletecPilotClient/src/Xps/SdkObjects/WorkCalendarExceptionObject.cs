/*
 * Copies a core work calendar exception entry into the SDK interface shape, keeping its object id
 * and assigning its schedule by reference; CalendarDay.Create uses Create as the per-item
 * converter.
 */
using System;
using SdkDomain = Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using CalendarDomain = Welletec.Pilot.Core.WorkingDaysCalendar;

namespace Welletec.Pilot.Client.Xps.SdkObjects
{
    internal class WorkCalendarExceptionObject : SdkDomain.IWorkCalendarExceptionObject
    {
        public static WorkCalendarExceptionObject Create(CalendarDomain.IWorkCalendarExceptionObject calendarExpObject)
            => new WorkCalendarExceptionObject()
            {
                ObjectId = calendarExpObject.ObjectId,
                Schedule = calendarExpObject.Schedule
            };
        public Guid ObjectId { get; set; }
        public SdkDomain.WorkCalendarException Schedule { get; set; }
    }
}
