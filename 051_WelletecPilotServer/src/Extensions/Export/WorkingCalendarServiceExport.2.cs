/*
 * Exposes calendar days of persons and organisation units through SDK interfaces. A request loads
 * the person or unit from the backend and wraps it in a PersonalWorkingDaysCalculator. The shared
 * async calculator then computes the day, and the result is converted into the SDK classes defined
 * here. The change event is forwarded to that shared calculator.
 */
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using CoreCalendar = Welletec.Pilot.Core.WorkingDaysCalendar;

namespace Welletec.Pilot.Server.Extensions.Export
{
    /// <summary>
    /// Wraps one core calendar entry for the SDK side, taking ObjectId and Schedule from the core
    /// object.
    /// </summary>
    class WorkCalendarObject : IWorkCalendarObject
    {
        public static WorkCalendarObject Create(CoreCalendar.IWorkCalendarObject calendarObject)
        {
            return new WorkCalendarObject
            {
                ObjectId = calendarObject.ObjectId,
                Schedule = calendarObject.Schedule
            };
        }

        public Guid ObjectId { get; set; }

        public WorkCalendar Schedule { get; set; }
    }

    class WorkCalendarExceptionObject : IWorkCalendarExceptionObject
    {
        public static WorkCalendarExceptionObject Create(CoreCalendar.IWorkCalendarExceptionObject calendarExpObject)
        {
            return new WorkCalendarExceptionObject
            {
                ObjectId = calendarExpObject.ObjectId,
                Schedule = calendarExpObject.Schedule
            };
        }

        public Guid ObjectId { get; set; }

        public WorkCalendarException Schedule { get; set; }
    }

    class CalendarDay : ICalendarDay
    {
        public static CalendarDay Create(CoreCalendar.ICalendarDay calendarDay)
        {
            // ToList runs the conversions at this point, so the returned day holds finished lists
            // rather than queries over the core day. WorkingHours is assigned as is.
            return new CalendarDay
            {
                WorkCalendars = calendarDay.WorkCalendars.Select(x => WorkCalendarObject.Create(x)).ToList(),
                WorkCalendarExceptions = calendarDay.WorkCalendarExceptions.Select(x => WorkCalendarExceptionObject.Create(x)).ToList(),
                WorkingHours = calendarDay.WorkingHours
            };
        }

        public IReadOnlyList<IWorkCalendarObject> WorkCalendars { get; set; }

        public IReadOnlyList<IWorkCalendarExceptionObject> WorkCalendarExceptions { get; set; }

        public IReadOnlyList<WorkingHours> WorkingHours { get; set; }
    }

    [Export(typeof(IWorkingCalendarService))]
    class WorkingCalendarServiceExport : IWorkingCalendarService
    {
        private CoreCalendar.IAsyncWorkingDaysCalculator _calculator;
        private IDatabaseBackend _backend;

        public WorkingCalendarServiceExport(CoreCalendar.IAsyncWorkingDaysCalculator calculator, IDatabaseBackend backend)
        {
            _calculator = calculator;
            _backend = backend;
        }

        /// <summary>
        /// Handlers go onto the core calculator's event, so that calculator raises them, not this
        /// class.
        /// </summary>
        public event EventHandler<CalendarChangedEventArgs> OnChanged
        {
            add
            {
                _calculator.OnChanged += value;
            }
            remove
            {
                _calculator.OnChanged -= value;
            }
        }

        /// <summary>
        /// Unlike WorkingCalendarManagerExport, this passes the date without a time-zone shift and
        /// builds the calculator with false.
        /// </summary>
        public async Task<ICalendarDay> GetOrgUnitCalendarDayAsync(int orgunitId, DateTime date)
        {
            var orgUnit = _backend.GetOrganisationUnit(orgunitId);
            var calculator = new CoreCalendar.PersonalWorkingDaysCalculator(_backend, orgUnit, false);

            return CalendarDay.Create(await _calculator.CalculateCalendarDayAsync(calculator, date));
        }

        public async Task<ICalendarDay> GetPersonCalendarDayAsync(int personId, DateTime date)
        {
            var person = _backend.GetPerson(personId);
            var calculator = new CoreCalendar.PersonalWorkingDaysCalculator(_backend, person, false);

            // The core day is converted only after the await completes.
            return CalendarDay.Create(await _calculator.CalculateCalendarDayAsync(calculator, date));
        }
    }
}
