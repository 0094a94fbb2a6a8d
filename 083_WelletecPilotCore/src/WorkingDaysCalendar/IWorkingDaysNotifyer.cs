/*
 * Declares one event through which changes to a working-days calendar are announced.
 */
using System;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public interface IWorkingDaysNotifyer
    {
        event EventHandler<CalendarChangedEventArgs> OnChanged;
    }
}
