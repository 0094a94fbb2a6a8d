/*
 * Async calculator that reports and announces its initialization, raises calendar-change events,
 * and computes a date's calendar day from a personal calculator.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public interface IAsyncWorkingDaysCalculator
    {
        bool IsInitialized { get; }
        event EventHandler OnInitialization;
        event EventHandler<CalendarChangedEventArgs> OnChanged;

        Task<ICalendarDay> CalculateCalendarDayAsync(IPersonalWorkingDaysCalculator cache, DateTime date);
    }
}
