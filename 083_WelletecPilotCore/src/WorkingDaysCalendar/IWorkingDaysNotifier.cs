/*
 * Contract for anything that raises an event with arguments when calendars change.
 */
using System;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public interface IWorkingDaysNotifier
    {
        event EventHandler<CalendarChangedEventArgs> OnChanged;
    }
}
