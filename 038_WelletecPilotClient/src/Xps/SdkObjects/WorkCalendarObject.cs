/*
 * Copies a core work calendar entry into the SDK interface shape, keeping its object id and
 * assigning its schedule by reference; CalendarDay.Create uses Create as the per-item converter.
 */
using System;
using SdkDomain = Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using CalendarDomain = Welletec.Pilot.Core.WorkingDaysCalendar;

namespace Welletec.Pilot.Client.Xps.SdkObjects
{
    internal class WorkCalendarObject : SdkDomain.IWorkCalendarObject
    {
        public static WorkCalendarObject Create(CalendarDomain.IWorkCalendarObject calendarObject)
            => new WorkCalendarObject()
            {
                ObjectId = calendarObject.ObjectId,
                Schedule = calendarObject.Schedule
            };
        public Guid ObjectId { get; set; }
        public SdkDomain.WorkCalendar Schedule { get; set; }
    }
}
