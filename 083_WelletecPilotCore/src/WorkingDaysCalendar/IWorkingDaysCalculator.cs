/*
 * Synchronous counterpart of the async calculator: computes a date's calendar day and raises
 * change events.
 */
using System;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public interface IWorkingDaysCalculator: IWorkingDaysNotifier
    {
        ICalendarDay CalculateCalendarDay(IPersonalWorkingDaysCalculator cache, DateTime date);
    }
}
