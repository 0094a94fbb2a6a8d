using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using Welletec.Pilot.Theme.Controls.FullYearCalendar;

namespace Welletec.Pilot.ClientCore.ObjectCard.ExtendedDateTime.CalendarDateHighlightProvider
{
    /// <summary>
    /// Highlights the days off of one person's or unit's calendar: days a calendar covers without
    /// working hours. Days no calendar covers stay plain.
    /// </summary>
    public class DateHighlightProvider : IDateHighlightProvider
    {
        private readonly IObjectCardViewModelContext _context;
        private readonly IPersonalWorkingDaysCalculator _workingDays;

        public DateHighlightProvider(IObjectCardViewModelContext context, IPersonalWorkingDaysCalculator workingDays)
        {
            _context = context;
            _workingDays = workingDays;
        }

        public async Task<bool> IsHighlightedAsync(DateTime date)
        {
            var day = await _context.CalendarObserver.WorkingDaysCalculator.CalculateCalendarDayAsync(_workingDays, date);
            return day != null && day.WorkCalendars.Any() && !day.WorkingHours.IsWorkingDay();
        }
    }
}
