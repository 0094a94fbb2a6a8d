/*
 * Answers working-date and working-day-count questions for a person or an organisation unit. Each
 * public method builds a fresh PersonalWorkingDaysCalculator from the backend and pairs it with
 * the shared async calculator in a WorkingDaysCalculatorManager. It then shifts the input dates by
 * the time zone of the calculator's Person before asking. Nothing is kept between calls.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using System;

namespace Welletec.Pilot.Server.Extensions.Export
{
    [Export(typeof(IWorkingCalendarManager))]
    class WorkingCalendarManagerExport : IWorkingCalendarManager
    {
        private IAsyncWorkingDaysCalculator _daysCalculator;
        private IDatabaseBackend _backend;

        public WorkingCalendarManagerExport(IAsyncWorkingDaysCalculator daysCalculator, IDatabaseBackend backend)
        {
            _daysCalculator = daysCalculator;
            _backend = backend;
        }

        /// <summary>
        /// All four methods follow the same flow. When Person is null, ShiftToTimeZone receives a
        /// null time zone.
        /// </summary>
        public Task<DateTime> GetOrgUnitWorkingDateAsync(DateTime start, int workingDays, int orgunitId)
        {
            var calculator = this.GetOrgUnitCachedWorkingDays(orgunitId);
            var manager = new WorkingDaysCalculatorManager(_daysCalculator, calculator);

            return manager.CountWorkingDateAsync(start.ShiftToTimeZone(calculator.Person?.TimeZone), workingDays);
        }

        public Task<DateTime> GetPersonWorkingDateAsync(DateTime start, int workingDays, int personId)
        {
            var calculator = this.GetPersonCachedWorkingDays(personId);
            var manager = new WorkingDaysCalculatorManager(_daysCalculator, calculator);

            return manager.CountWorkingDateAsync(start.ShiftToTimeZone(calculator.Person?.TimeZone), workingDays);
        }

        public Task<int> GetOrgUnitWorkingDaysCountAsync(DateTime start, DateTime end, int orgunitId)
        {
            var calculator = this.GetOrgUnitCachedWorkingDays(orgunitId);
            var manager = new WorkingDaysCalculatorManager(_daysCalculator, calculator);

            // Start and end are shifted by the same zone, so the count is taken in one time frame.
            return manager.GetWorkingDaysCountAsync(start.ShiftToTimeZone(calculator.Person?.TimeZone), end.ShiftToTimeZone(calculator.Person?.TimeZone));
        }

        public Task<int> GetPersonWorkingDaysCountAsync(DateTime start, DateTime end, int personId)
        {
            var calculator = this.GetPersonCachedWorkingDays(personId);
            var manager = new WorkingDaysCalculatorManager(_daysCalculator, calculator);

            return manager.GetWorkingDaysCountAsync(start.ShiftToTimeZone(calculator.Person?.TimeZone), end.ShiftToTimeZone(calculator.Person?.TimeZone));
        }

        /// <summary>
        /// Passes true as the third argument, where WorkingCalendarServiceExport passes false for
        /// the same calculator type.
        /// </summary>
        private IPersonalWorkingDaysCalculator GetPersonCachedWorkingDays(int personId)
        {
            var person = _backend.GetPerson(personId);
            return new PersonalWorkingDaysCalculator(_backend, person, true);
        }

        private IPersonalWorkingDaysCalculator GetOrgUnitCachedWorkingDays(int orgUnitId)
        {
            var orgUnit = _backend.GetOrganisationUnit(orgUnitId);
            return new PersonalWorkingDaysCalculator(_backend, orgUnit, true);
        }
    }
}
