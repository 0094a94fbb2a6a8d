/*
 * Implements the SDK working-calendar manager for extensions, answering date arithmetic in working
 * days for a person or an organisation unit. Each call looks the subject up in the database
 * backend and builds a fresh PersonalWorkingDaysCalculator for it. It wraps that calculator,
 * together with the shared IAsyncWorkingDaysCalculator, in a new WorkingDaysCalculatorManager. The
 * given dates are shifted to the time zone of the calculator's Person before the work is
 * delegated. Nothing is kept between calls, so each call reads the backend again.
 */
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.DataModifier;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using SdkScheduleException = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.WorkCalendarException;
using SdkCalendarDay = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.ICalendarDay;
using SdkExceptionObject = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.IWorkCalendarExceptionObject;
using SdkSchedule = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.WorkCalendar;
using SdkScheduleObject = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.IWorkCalendarObject;
using SdkWeekDay = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.WeekDay;
using WorkingDaysCalendarManager = Welletec.Pilot.Core.WorkingDaysCalendar.WorkingDaysCalculatorManager;
using SDK = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.IWorkingCalendarManager;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.Extensions.Export
{
    [Export(typeof(SDK))]
    class WorkingCalendarManagerExport : SDK
    {
        private IAsyncWorkingDaysCalculator _daysCalculator;
        private IDatabaseBackend _backend;

        public WorkingCalendarManagerExport(IAsyncWorkingDaysCalculator daysCalculator, IDatabaseBackend backend)
        {
            _daysCalculator = daysCalculator;
            _backend = backend;
        }

        public Task<DateTime> GetOrgUnitWorkingDateAsync(DateTime start, int workingDays, int orgunitId)
        {
            var ouCalendar = GetOrgUnitCachedWorkingDays(orgunitId);
            var manager = new WorkingDaysCalendarManager(_daysCalculator, ouCalendar);
            // The start date is shifted before counting. When the calculator has no Person, a null
            // time zone is passed on to ShiftToTimeZone.
            return manager.CountWorkingDateAsync(start.ShiftToTimeZone(ouCalendar.Person?.TimeZone), workingDays);
        }

        public Task<DateTime> GetPersonWorkingDateAsync(DateTime start, int workingDays, int personId)
        {
            var personCalendar = GetPersonCachedWorkingDays(personId);
            var manager = new WorkingDaysCalendarManager(_daysCalculator, personCalendar);
            return manager.CountWorkingDateAsync(start.ShiftToTimeZone(personCalendar.Person?.TimeZone), workingDays);
        }

        public Task<int> GetOrgUnitWorkingDaysCountAsync(DateTime start, DateTime end, int orgunitId)
        {
            var ouCalendar = GetOrgUnitCachedWorkingDays(orgunitId);
            var manager = new WorkingDaysCalendarManager(_daysCalculator, ouCalendar);
            // Start and end are shifted to the same time zone, so both ends of the range are
            // compared in one zone.
            return manager.GetWorkingDaysCountAsync(start.ShiftToTimeZone(ouCalendar.Person?.TimeZone), end.ShiftToTimeZone(ouCalendar.Person?.TimeZone));
        }

        public Task<int> GetPersonWorkingDaysCountAsync(DateTime start, DateTime end, int personId)
        {
            var personCalendar = GetPersonCachedWorkingDays(personId);
            var manager = new WorkingDaysCalendarManager(_daysCalculator, personCalendar);
            return manager.GetWorkingDaysCountAsync(start.ShiftToTimeZone(personCalendar.Person?.TimeZone), end.ShiftToTimeZone(personCalendar.Person?.TimeZone));
        }

        private IPersonalWorkingDaysCalculator GetPersonCachedWorkingDays(int personId)
        {
            var person = _backend.GetPerson(personId);
            // The third argument is true here, whereas WorkingCalendarServiceExport passes false
            // for its lookups of single days.
            return new PersonalWorkingDaysCalculator(_backend, person, true);
        }

        private IPersonalWorkingDaysCalculator GetOrgUnitCachedWorkingDays(int orgUnitId)
        {
            var orgUnit = _backend.GetOrganisationUnit(orgUnitId);
            // An organisation unit gets the same calculator type as a person. The methods above
            // then take the time zone from that calculator's Person property.
            return new PersonalWorkingDaysCalculator(_backend, orgUnit, true);
        }
    }
}
