/*
 * Caches the work calendars and exceptions that concern one person or org unit, and answers which
 * of them apply on a date. SetData fills the caches during loading, and Initialized then sets
 * IsCached. NotifyChange keeps the caches in step with schedule changes and raises OnChanged when
 * a cached entry is added, replaced or removed. A schedule is relevant when it lists the person,
 * or lists the org unit or any of its ancestors.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public class PersonalWorkingDaysCalculator : WorkingDaysNotifier, IPersonalWorkingDaysCalculator
    {
        private readonly IDatabaseBackend _backend;
        private readonly INOrganisationUnit _orgUnit;
        private readonly INPerson _person;
        private readonly bool _timezoneRelated;
        /// <summary>
        /// The caches are keyed by object id, so setting the same object again replaces the earlier
        /// entry.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, WorkCalendarObject> _workCalendars
            = new ConcurrentDictionary<Guid, WorkCalendarObject>();
        private readonly ConcurrentDictionary<Guid, WorkCalendarExceptionObject> _workException
            = new ConcurrentDictionary<Guid, WorkCalendarExceptionObject>();

        public PersonalWorkingDaysCalculator(IDatabaseBackend backend, INOrganisationUnit orgUnit, bool timezoneRelated = true)
        {
            _backend = backend;
            _orgUnit = orgUnit;
            // The person is looked up as the main person on the position. _person is null-checked
            // later.
            _person = backend.GetMainPersonOnPosition(orgUnit.Id);
            _timezoneRelated = timezoneRelated;
        }

        public PersonalWorkingDaysCalculator(IDatabaseBackend backend, INPerson person, bool timezoneRelated = true)
        {
            _backend = backend;
            _person = person;
            // The org unit comes from the person's main position.
            _orgUnit = backend.GetOrganisationUnit(person.MainPosition());
            _timezoneRelated = timezoneRelated;
        }
        
        public bool IsCached { get; private set; }
        public INPerson Person { get { return _person; } }

        public INOrganisationUnit OrgUnit { get { return _orgUnit; } }

        public void Initialized()
        {
            IsCached = true;
        }

        public void SetData(WorkCalendarObject calendarObject)
        {
            // Irrelevant schedules are dropped without notice.
            if (!IsRelevant(calendarObject.Schedule))
                return;
            _workCalendars[calendarObject.ObjectId] = calendarObject;
        }

        public void SetData(WorkCalendarExceptionObject calendarObject)
        {
            if (!IsRelevant(calendarObject.Schedule))
                return;
            _workException[calendarObject.ObjectId] = calendarObject;
        }

        public IReadOnlyList<IWorkCalendarObject> GetRelevantCalendars(DateTime date)
        {
            var relevants = new List<IWorkCalendarObject>();
            foreach (var calendar in _workCalendars)
            {
                if (!IsDateAffected(date, calendar.Value.Schedule))
                    continue;
                relevants.Add(calendar.Value);
            }
            var comparer = new WorkCalendarObjectComparer(_backend, _orgUnit, _person);
            // The result is sorted ascending by the comparer. Schedules naming the person, and
            // those on nearer units, end up later, and older ones come first on ties.
            IReadOnlyList<IWorkCalendarObject> sorted = relevants.OrderBy(x => x, comparer).ToList();
            return sorted;
        }

        public IReadOnlyList<IWorkCalendarExceptionObject> GetRelevantExceptions(DateTime date)
        {
            var relevants = new List<IWorkCalendarExceptionObject>();
            foreach (var calendar in _workException)
            {
                if (!IsDateAffected(date, calendar.Value.Schedule))
                    continue;
                relevants.Add(calendar.Value);
            }
            var comparer = new WorkCalendarExceptionObjectComparer(_backend, _orgUnit, _person);
            IReadOnlyList<IWorkCalendarExceptionObject> sorted = relevants.OrderBy(x => x, comparer).ToList();
            return sorted;
        }

        private bool IsRelevant(Schedule schedule)
        {
            return IsPersonAffected(schedule) || IsOrgUnitAffected(schedule);
        }

        public void NotifyChange(object source, CalendarChangedEventArgs e)
        {
            if (e.ChangeKind == ChangeKind.Added || e.ChangeKind == ChangeKind.Updated)
            {
                if (IsRelevant(e.Schedule))
                {
                    // The stored object supplies the type id and creation time for the cache
                    // entry.
                    var obj = _backend.GetObject(e.ObjectId);
                    WorkCalendar calendarSchedule = e.Schedule as WorkCalendar;
                    // The schedule is cached by its runtime type. A schedule of neither type is
                    // not stored, but subscribers are still notified.
                    if (calendarSchedule != null)
                        _workCalendars[e.ObjectId] = new WorkCalendarObject
                        {
                            ObjectId = e.ObjectId,
                            Schedule = calendarSchedule,
                            TypeId = obj.TypeId,
                            Created = obj.Created
                        };
                    WorkCalendarException exceptionSchedule = e.Schedule as WorkCalendarException;
                    if (exceptionSchedule != null)
                        _workException[e.ObjectId] = new WorkCalendarExceptionObject
                        {
                            ObjectId = e.ObjectId,
                            Schedule = exceptionSchedule,
                            TypeId = obj.TypeId,
                            Created = obj.Created
                        };
                    NotifySubscribers(e);
                }
                else
                {
                    // An update that no longer concerns this person or org unit removes the cached
                    // entry. Subscribers are notified only if something was actually removed.
                    WorkCalendarObject removedSchedule;
                    WorkCalendarExceptionObject removedException;
                    // The || short-circuits, so the exception cache is tried only when the id is
                    // not a cached calendar.
                    if (_workCalendars.TryRemove(e.ObjectId, out removedSchedule) || _workException.TryRemove(e.ObjectId, out removedException))
                    {
                        NotifySubscribers(e);
                    }
                }
            }
            else
            {
                // Any other change kind removes the entry, with the same notify-on-removal rule.
                WorkCalendarObject removedSchedule;
                WorkCalendarExceptionObject removedException;
                if (_workCalendars.TryRemove(e.ObjectId, out removedSchedule) || _workException.TryRemove(e.ObjectId, out removedException))
                {
                    NotifySubscribers(e);
                }
            }
        }

        private bool IsPersonAffected(Schedule schedule)
        {
            if (_person != null && schedule.People != null && schedule.People.Contains(_person.Id))
                return true;
            return false;
        }

        private bool IsOrgUnitAffected(Schedule schedule)
        {
            // This walks the parent chain up to the root, with ParentId -1, just as the comparer
            // does.
            if (schedule.OrgUnits == null || !schedule.OrgUnits.Any())
                return false;
            var orgUnit = _orgUnit;
            while (true)
            {
                if (schedule.OrgUnits.Contains(orgUnit.Id))
                    return true;
                if (orgUnit.ParentId == -1)
                    return false;
                orgUnit = _backend.GetOrganisationUnit(orgUnit.ParentId);
            }
        }

        private bool IsDateAffected(DateTime date, Schedule schedule)
        {
            // Both bounds are shifted into the person's time zone. With no person, a null zone is
            // passed.
            if (_timezoneRelated)
                return (!schedule.FromDate.HasValue || date >= TimeZoneHandler.ShiftToTimeZone(schedule.FromDate.Value, _person?.TimeZone)) && (!schedule.ToDate.HasValue || date <= TimeZoneHandler.ShiftToTimeZone(schedule.ToDate.Value, _person?.TimeZone));

            // A missing bound leaves that side open. Both bounds are inclusive.
            return (!schedule.FromDate.HasValue || date >= schedule.FromDate.Value) && (!schedule.ToDate.HasValue || date <= schedule.ToDate.Value);
        }

    }
}
