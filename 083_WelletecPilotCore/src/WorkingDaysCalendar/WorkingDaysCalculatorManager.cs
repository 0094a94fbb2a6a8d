/*
 * Answers calendar questions in whole working days, using an async calculator and a personal
 * cache: how many working days lie between two instants, where a number of working days from a
 * start ends, and where one timestamp's working day ends. Each method asks the calculator for one
 * day at a time and passes the result to CalendarUtils with the person's time zone. When either
 * dependency is null, the methods use plain day arithmetic with no calendar.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public class WorkingDaysCalculatorManager : IWorkingDaysCalculatorManager
    {
        private readonly IPersonalWorkingDaysCalculator _cachedData;
        private readonly IAsyncWorkingDaysCalculator _daysCalculator;

        public WorkingDaysCalculatorManager(IAsyncWorkingDaysCalculator daysCalculator, IPersonalWorkingDaysCalculator cachedData)
        {
            _daysCalculator = daysCalculator;
            _cachedData = cachedData;
        }
        /// <summary>
        /// Number of consecutive non-working days CountWorkingDateAsync tolerates before it throws
        /// CalendarCountException.
        /// </summary>
        private const int CALC_UPPER_LIMIT = 500;


        ///<summary>
        ///Поиск кол-ва рабочих дней в интервале [start,end] с учетом рабочих дней/выходных/исключений календаря
        ///</summary>
        public async Task<int> GetWorkingDaysCountAsync(DateTime start, DateTime end)
        {
            if (start >= end)
                return 0;
            // Measured from midnight of the start date. E.g. start Mon 10:00 and end Wed 09:00
            // give 2 days 9 hours, so Days is 2 and the loop visits Tue 10:00 and Wed 10:00.
            var split = end - start.Date;

            if (_daysCalculator == null || _cachedData == null)
                return split.Days;

            int workingDays = 0; 
            var calendarDay = await _daysCalculator.CalculateCalendarDayAsync(_cachedData, start);
            // The start day counts only if it is a working day whose working day begins inside
            // [start, end].
            if (calendarDay.WorkCalendars.Any() && calendarDay.WorkingHours.IsWorkingDay())
            {
                var startOfWorkingDay = CalendarUtils.StartOfWorkingDay(start, calendarDay, _cachedData.Person?.TimeZone);
                if (startOfWorkingDay <= end && start <= startOfWorkingDay)
                    workingDays++;
            }

            // Kept so the next iteration can tell whether the previous working day ends on the end
            // date.
            var endOfWorkingDay = CalendarUtils.EndOfWorkingDay(start, calendarDay, _cachedData.Person?.TimeZone);

            foreach (var day in Enumerable.Range(1, split.Days).Select(i=>start.AddDays(i)))
            {
                var previousEndOfWorkingDay = endOfWorkingDay;

                calendarDay = await _daysCalculator.CalculateCalendarDayAsync(_cachedData, day);

                endOfWorkingDay = CalendarUtils.EndOfWorkingDay(day, calendarDay, _cachedData.Person?.TimeZone);

                // The previous working day ends on the end date, so it runs past midnight. If it
                // finishes after end, one day is subtracted, and either way the end date is not
                // counted on its own.
                if (day.Date == end.Date && previousEndOfWorkingDay.Date == end.Date)
                {
                    if (previousEndOfWorkingDay > end)
                        workingDays--;
                    continue;
                }

                // A date with no relevant calendar counts as a working day.
                if (!calendarDay.WorkCalendars.Any())
                {
                    workingDays++;
                    continue;
                }
                
                // On the end date the day counts only if its whole working day, both start and
                // end, lies inside [start, end].
                if (day.Date == end.Date)
                {
                    if (calendarDay.WorkingHours.IsWorkingDay())
                    {
                        var startOfWorkingDay = CalendarUtils.StartOfWorkingDay(day, calendarDay, _cachedData.Person?.TimeZone);
                        if (startOfWorkingDay >= start && endOfWorkingDay <= end)
                            workingDays++;
                    } continue;
                }
               
                // Other dates count when they are working days whose working day starts no earlier
                // than start; non-working days add nothing.
                if (calendarDay.WorkingHours.IsWorkingDay())
                {
                    var startOfWorkingDay = CalendarUtils.StartOfWorkingDay(day, calendarDay, _cachedData.Person?.TimeZone);
                    if (startOfWorkingDay >= start)
                        workingDays++;
                    continue;
                }
            }
               
            return workingDays;
        }
        

        ///<summary>
        ///Поиск даты концы рабочего дня текущей даты + абсолютное кол-во дней (интервал)
        ///</summary>
        public async Task<DateTime> CountWorkingDateAsync(DateTime start, long workingDays)
        {
            // Without calculator or cache, the result is the end of the day workingDays calendar
            // days later, with no calendar applied.
            if (_daysCalculator == null || _cachedData == null)
                return CalendarUtils.EndOfWorkingDay(start.AddDays(workingDays), null, null);

            var day = start;
            var daysLeft = workingDays;
            int holidayInRow = 0;
            // The previous day's end is needed to see whether start falls in the gap between two
            // working days.
            var previousCalendarDay = await _daysCalculator.CalculateCalendarDayAsync(_cachedData, start.AddDays(-1));
            var previousEndOfWorkingDay = CalendarUtils.EndOfWorkingDay(day.AddDays(-1), previousCalendarDay, _cachedData.Person?.TimeZone);
            var calendarDay = await _daysCalculator.CalculateCalendarDayAsync(_cachedData, start);
            if (calendarDay.WorkCalendars.Any() && calendarDay.WorkingHours.IsWorkingDay())
            {
                var startOfWorkingDay = CalendarUtils.StartOfWorkingDay(start, calendarDay, _cachedData.Person?.TimeZone);
                // Start uses up one day only if it lies after the previous working day ended and
                // no later than today's working day begins. E.g. with workingDays 1 this leaves
                // daysLeft 0, the loop is skipped and day stays at start.
                if (start>=previousEndOfWorkingDay && start <= startOfWorkingDay)
                    daysLeft--;
            }
            while (daysLeft > 0)
            {
                day = day.AddDays(1);
                previousCalendarDay = calendarDay;
                calendarDay = await _daysCalculator.CalculateCalendarDayAsync(_cachedData, day);
                // Dates without a calendar count as working days; both counted branches reset the
                // run of consecutive days off.
                if (!calendarDay.WorkCalendars.Any())
                {
                    holidayInRow = 0;
                    daysLeft--;
                }
                else if (calendarDay.WorkingHours.IsWorkingDay())
                {
                    holidayInRow = 0;
                    var startOfWorkingDay = CalendarUtils.StartOfWorkingDay(day, calendarDay, _cachedData.Person?.TimeZone);
                    if (startOfWorkingDay >= start)
                        daysLeft--;
                }
                else
                {
                    holidayInRow++;
                    if (holidayInRow >= CALC_UPPER_LIMIT)
                        throw new CalendarCountException(_cachedData.Person, _cachedData.OrgUnit);
                }
            }
            // If the working day of the date before the final one runs into the final day, that
            // end is the answer.
            previousEndOfWorkingDay = CalendarUtils.EndOfWorkingDay(day.AddDays(-1), previousCalendarDay, _cachedData.Person?.TimeZone);
            if (previousEndOfWorkingDay >= day)
                return previousEndOfWorkingDay;

            var endOfWorkingDay = CalendarUtils.EndOfWorkingDay(day, calendarDay, _cachedData.Person?.TimeZone);
            // Otherwise the final day's end is used if it is not before start; if it is, the end
            // of the following day is computed with the same calendar day.
            if (endOfWorkingDay >= start )
                return endOfWorkingDay;

            return CalendarUtils.EndOfWorkingDay(day.AddDays(+1), calendarDay, _cachedData.Person?.TimeZone);
        }


        /// <summary>
        /// Uses the same fallback as the other methods: without calculator or cache, the end is
        /// computed with no calendar and no time zone.
        /// </summary>
        public async Task<DateTime> EndOfWorkingDayAsync(DateTime timeStamp)
        {
            if (_cachedData != null && _daysCalculator != null)
            {
                var calendarDay = await _daysCalculator.CalculateCalendarDayAsync(_cachedData, timeStamp);
                return CalendarUtils.EndOfWorkingDay(timeStamp, calendarDay, _cachedData.Person?.TimeZone);
            }
            return CalendarUtils.EndOfWorkingDay(timeStamp, null, null);
        }
    }
}
