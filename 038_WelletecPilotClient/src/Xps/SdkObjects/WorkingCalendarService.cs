/*
 * Gives SDK callers the calendar day of a person or organisation unit and forwards change
 * notifications. Each lookup builds a PersonalWorkingDaysCalculator for the subject, lets the
 * injected asynchronous calculator compute the day, and converts the result with
 * CalendarDay.Create, which turns missing lists into empty ones.
 */
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using System;
using System.Threading.Tasks;
using CalendarDomain = Welletec.Pilot.Core.WorkingDaysCalendar;
using SdkDomain = Welletec.Pilot.SDK.Common.WorkingDaysCalendar;

namespace Welletec.Pilot.Client.Xps.SdkObjects
{
    internal class WorkingCalendarService : IWorkingCalendarService
    {
        private readonly IAsyncWorkingDaysCalculator _calculator;
        private readonly IProjectionsRepository _repository;

        public WorkingCalendarService(IAsyncWorkingDaysCalculator calculator, IProjectionsRepository repository)
        {
            _calculator = calculator;
            _repository = repository;
        }

        public event EventHandler<SdkDomain.CalendarChangedEventArgs> OnChanged
        {
            // Handlers are attached straight to the injected calculator's event, so that
            // calculator holds them and removal needs the same delegate instance.
            add => _calculator.OnChanged += value;
            remove => _calculator.OnChanged -= value;
        }

        public async Task<SdkDomain.ICalendarDay> GetOrgUnitCalendarDayAsync(int orgunitId, DateTime date)
        {
            var orgUnit = _repository.GetOrganisationUnit(orgunitId);
            var calculator = new PersonalWorkingDaysCalculator(_repository.AsDatabaseBackend(), orgUnit, false);
            // Unlike WorkingCalendarManager, the date is passed on without any time zone shift.
            var calendarDay = await _calculator.CalculateCalendarDayAsync(calculator, date);
            return CalendarDay.Create(calendarDay);
        }

        public async Task<SdkDomain.ICalendarDay> GetPersonCalendarDayAsync(int personId, DateTime date)
        {
            var person = _repository.GetPerson(personId);
            var calculator = new PersonalWorkingDaysCalculator(_repository.AsDatabaseBackend(), person, false);
            var calendarDay = await _calculator.CalculateCalendarDayAsync(calculator, date);
            return CalendarDay.Create(calendarDay);
        }
    }
}
