/*
 * Implements the SDK working-calendar service, giving extensions the calendar of a person or
 * organisation unit for a single date. Each call loads the subject from the backend and builds a
 * PersonalWorkingDaysCalculator with false as its third argument. It then asks the shared
 * calculator for that day and wraps the result with CalendarDay.Create.
 */
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.DataModifier;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using SdkCalendarDay = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.ICalendarDay;
using WorkingDaysCalendarManager = Welletec.Pilot.Core.WorkingDaysCalendar.WorkingDaysCalculatorManager;
using SDK = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.IWorkingCalendarService;

namespace Welletec.Pilot.Server.Extensions.Export
{
    [Export(typeof(SDK))]
    class WorkingCalendarServiceExport : SDK
    {
        private IAsyncWorkingDaysCalculator _calculator;
        private IDatabaseBackend _backend;

        public WorkingCalendarServiceExport(IAsyncWorkingDaysCalculator calculator, IDatabaseBackend backend)
        {
            _calculator = calculator;
            _backend = backend;
        }

        public event EventHandler<Welletec.Pilot.SDK.Common.WorkingDaysCalendar.CalendarChangedEventArgs> OnChanged
        {
            // Handlers are attached to the shared calculator itself, so removing one needs the
            // same delegate that was added.
            add => _calculator.OnChanged += value;
            remove => _calculator.OnChanged -= value;
        }

        public async Task<SdkCalendarDay> GetOrgUnitCalendarDayAsync(int orgunitId, DateTime date)
        {
            var orgUnit = _backend.GetOrganisationUnit(orgunitId);
            var personalCalculator = new PersonalWorkingDaysCalculator(_backend, orgUnit, false);
            // Unlike WorkingCalendarManagerExport, this passes the date on without shifting it to
            // a time zone.
            var calendarDay = await _calculator.CalculateCalendarDayAsync(personalCalculator, date);
            return CalendarDay.Create(calendarDay);
        }

        public async Task<SdkCalendarDay> GetPersonCalendarDayAsync(int personId, DateTime date)
        {
            var person = _backend.GetPerson(personId);
            var personalCalculator = new PersonalWorkingDaysCalculator(_backend, person, false);
            var calendarDay = await _calculator.CalculateCalendarDayAsync(personalCalculator, date);
            return CalendarDay.Create(calendarDay);
        }
        
    }
}
