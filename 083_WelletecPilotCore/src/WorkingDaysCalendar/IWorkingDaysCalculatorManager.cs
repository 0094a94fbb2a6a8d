/*
 * Working-day arithmetic: the date a count of working days from a start, the number of working
 * days between two dates, and the end of a timestamp's working day.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public interface IWorkingDaysCalculatorManager
    {
        Task<DateTime> CountWorkingDateAsync(DateTime start, long workingDays);
        Task<int> GetWorkingDaysCountAsync(DateTime start, DateTime end);
        Task<DateTime> EndOfWorkingDayAsync(DateTime timeStamp);
    }
}
