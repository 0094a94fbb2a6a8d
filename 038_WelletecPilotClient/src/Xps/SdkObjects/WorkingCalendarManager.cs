/*
 * Answers working-date and working-day-count questions for a person or an organisation unit. Each
 * call builds a fresh PersonalWorkingDaysCalculator for that subject from the repository, pairs it
 * with the injected asynchronous calculator in a new WorkingDaysCalculatorManager, and shifts the
 * input dates into the time zone of the calculator's Person first. Nothing is kept between calls
 * besides the two injected services.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using WorkingDaysCalculatorManager = Welletec.Pilot.Core.WorkingDaysCalendar.WorkingDaysCalculatorManager;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;

namespace Welletec.Pilot.Client.Xps.SdkObjects
{
    internal class WorkingCalendarManager : IWorkingCalendarManager
    {
        private IAsyncWorkingDaysCalculator _daysCalculator;
        private IProjectionsRepository _repository;
        public WorkingCalendarManager(IAsyncWorkingDaysCalculator daysCalculator, IProjectionsRepository repository)
        {
            _daysCalculator = daysCalculator;
            _repository = repository;
        }

        public Task<DateTime> GetOrgUnitWorkingDateAsync(DateTime start, int workingDays, int orgunitId)
        {
            var calculator = GetOrgUnitCachedWorkingDays(orgunitId);
            var calendarManager = new WorkingDaysCalculatorManager(_daysCalculator, calculator);
            // Only the start is shifted, and the returned date comes back as the manager produces
            // it, with no shift back; when Person is null, a null time zone is passed on.
            return calendarManager.CountWorkingDateAsync(start.ShiftToTimeZone(calculator.Person?.TimeZone), workingDays);

        }
        public Task<DateTime> GetPersonWorkingDateAsync(DateTime start, int workingDays, int personId)
        {
            var calculator = GetPersonCachedWorkingDays(personId);
            var calendarManager = new WorkingDaysCalculatorManager(_daysCalculator, calculator);
            return calendarManager.CountWorkingDateAsync(start.ShiftToTimeZone(calculator.Person?.TimeZone), workingDays);
            
        }
        public Task<int> GetOrgUnitWorkingDaysCountAsync(DateTime start, DateTime end, int orgunitId)
        {
            var calculator = GetOrgUnitCachedWorkingDays(orgunitId);
            var calendarManager = new WorkingDaysCalculatorManager(_daysCalculator, calculator);
            // Both bounds are shifted with the same time zone, so the count is taken in one zone;
            // for an org unit that zone still comes from the calculator's Person.
            return calendarManager.GetWorkingDaysCountAsync(start.ShiftToTimeZone(calculator.Person?.TimeZone), end.ShiftToTimeZone(calculator.Person?.TimeZone));
        }

        public Task<int> GetPersonWorkingDaysCountAsync(DateTime start, DateTime end, int personId)
        {
            var calculator = GetPersonCachedWorkingDays(personId);
            var calendarManager = new WorkingDaysCalculatorManager(_daysCalculator, calculator);
            return calendarManager.GetWorkingDaysCountAsync(start.ShiftToTimeZone(calculator.Person?.TimeZone), end.ShiftToTimeZone(calculator.Person?.TimeZone));
        }

        private IPersonalWorkingDaysCalculator GetPersonCachedWorkingDays(int personId)
        {
            var person = _repository.GetPerson(personId);
            // The third argument is true here, whereas WorkingCalendarService passes false when it
            // builds the same calculator.
            return new PersonalWorkingDaysCalculator(_repository.AsDatabaseBackend(), person, true);
        }

        private IPersonalWorkingDaysCalculator GetOrgUnitCachedWorkingDays(int orgUnitId)
        {
            var orgunit = _repository.GetOrganisationUnit(orgUnitId);
            return new PersonalWorkingDaysCalculator(_repository.AsDatabaseBackend(), orgunit, true);
        }

    }
}
