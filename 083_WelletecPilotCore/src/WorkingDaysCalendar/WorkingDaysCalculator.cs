/*
 * Keeps in-memory copies of work calendars and calendar exceptions, keyed by object id, and works
 * out which working hours apply on a given date. Added, updated and removed objects arrive through
 * the listener methods. OnUpdate deserializes the "schedule" attribute and stores it with its raw
 * string, and subscribers are notified only when that string changed. A per-person cache is filled
 * from these dictionaries when CalculateCalendarDay first meets it, and is then subscribed to
 * later changes.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar.Serializer;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public class WorkingDaysCalculator : WorkingDaysNotifier, ICalendarChangeListener, IWorkingDaysCalculator
    {
        /// <summary>
        /// Pairs a deserialized calendar with the schedule string it came from, so an update
        /// carrying the same string can be ignored.
        /// </summary>
        private class WorkCalendarObjectInternal
        {
            public WorkCalendarObject WorkCalendarObject { get; set; }
            public string Serialized { get; set; }
        }

        private class WorkCalendarExceptionObjectInternal
        {
            public WorkCalendarExceptionObject WorkCalendarExceptionObject { get; set; }
            public string Serialized { get; set; }
        }

        private readonly IDatabaseBackend _backend;
        private readonly bool _isTimeLocal;
        /// <summary>
        /// Both dictionaries are keyed by object id; OnUpdate puts an id into one of them depending
        /// on its type, and NotifyRemoved checks calendars before exceptions.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, WorkCalendarObjectInternal> _workCalendars = new ConcurrentDictionary<Guid, WorkCalendarObjectInternal>();
        private readonly ConcurrentDictionary<Guid, WorkCalendarExceptionObjectInternal> _workException = new ConcurrentDictionary<Guid, WorkCalendarExceptionObjectInternal>();

        /// <summary>
        /// isTimeLocal is passed to the schedule deserializer for every calendar and exception
        /// converted here.
        /// </summary>
        public WorkingDaysCalculator(IDatabaseBackend backend, bool isTimeLocal)
        {
            _backend = backend;
            _isTimeLocal = isTimeLocal;
        }

        public ICalendarDay CalculateCalendarDay(IPersonalWorkingDaysCalculator cache, DateTime date)
        {
            var result = new CalendarDay();

            SetUpCache(cache);

            result.WorkCalendars = cache.GetRelevantCalendars(date);
            // With no relevant calendar, the result carries only WorkCalendars, and exceptions and
            // working hours are not looked up.
            if (!result.WorkCalendars.Any())
                return result;

            result.WorkCalendarExceptions = cache.GetRelevantExceptions(date);

            result.WorkingHours = GetWorkingHours(result, date);

            return result;
        }

        /// <summary>
        /// Returns early when the cache reports IsCached, so the copying and subscribing happen
        /// only for a cache not yet set up. The cache receives every stored calendar and exception,
        /// then is subscribed to OnChanged so later changes reach it, and only then is it marked
        /// initialized.
        /// </summary>
        private void SetUpCache(IPersonalWorkingDaysCalculator cache)
        {
            if (cache.IsCached)
                return;

            foreach (var work in _workCalendars)
                cache.SetData(work.Value.WorkCalendarObject);
            foreach (var exception in _workException)
                cache.SetData(exception.Value.WorkCalendarExceptionObject);

            OnChanged += cache.NotifyChange;
            cache.Initialized();
        }
        
        /// <summary>
        /// An exception overrides the regular calendar, and when several apply the last one in the
        /// list wins. A null hours list from either source becomes an empty list. The caller has
        /// already returned on an empty WorkCalendars, so LastOrDefault is not null here.
        /// </summary>
        private IReadOnlyList<Welletec.Pilot.SDK.Common.WorkingDaysCalendar.WorkingHours> GetWorkingHours(ICalendarDay calendarDay, DateTime date)
        {
            if (calendarDay.WorkCalendarExceptions.Any())
                return calendarDay.WorkCalendarExceptions.Last().Schedule.WorkingHours ?? new List<Welletec.Pilot.SDK.Common.WorkingDaysCalendar.WorkingHours>();
            else
                return calendarDay.WorkCalendars.LastOrDefault().Schedule.Weekdays.GetWorkingHours(date.DayOfWeek) ??
                    new List<Welletec.Pilot.SDK.Common.WorkingDaysCalendar.WorkingHours>();
               
        }

        public void NotifyAdded(INObject obj)
        {
            Schedule schedule;
            if (OnUpdate(obj, out schedule))
                NotifySubscribers(new CalendarChangedEventArgs(obj.Id, ChangeKind.Added, schedule));
        }

        public void NotifyUpdated(INObject obj)
        {
            Schedule schedule;
            if (OnUpdate(obj, out schedule))
                NotifySubscribers(new CalendarChangedEventArgs(obj.Id, ChangeKind.Updated, schedule));
        }

        /// <summary>
        /// Calendars are tried first; an id found in neither dictionary produces no notification.
        /// </summary>
        public void NotifyRemoved(Guid id)
        {
            WorkCalendarObjectInternal workCalendarObjectInternal;
            if (_workCalendars.TryRemove(id, out workCalendarObjectInternal))
            {
                NotifySubscribers(new CalendarChangedEventArgs(id, ChangeKind.Removed, null));
            }
            else
            {
                WorkCalendarExceptionObjectInternal workCalendarExceptionObjectInternal;
                if (_workException.TryRemove(id, out workCalendarExceptionObjectInternal))
                {
                    NotifySubscribers(new CalendarChangedEventArgs(id, ChangeKind.Removed, null));
                }
            }
        }

        /// <summary>
        /// Returns true only when something was stored. A type unknown to the backend, a missing
        /// schedule attribute or an unchanged schedule string each return false and leave the out
        /// value null.
        /// </summary>
        private bool OnUpdate(INObject obj, out Schedule shedule)
        {
            shedule = null;
            INType type;
            DValue schedule;
            if (!_backend.GetTypes().TryGetValue(obj.TypeId, out type))
                return false;
            if (!obj.Attributes.TryGetValue("schedule", out schedule))
                return false;
            // Objects of this type name are work calendars; every other type that has a schedule
            // attribute is treated as a calendar exception.
            if (type.Name == "calendar_work_schedule_9E24")
            {
                WorkCalendarObjectInternal workCalendarInternal;
                if (_workCalendars.TryGetValue(obj.Id, out workCalendarInternal))
                {
                    if (workCalendarInternal.Serialized == schedule.StrValue)
                        return false;
                }
                
                var workCalendar = ConvertToWorkCalendar(obj);
                
                // Indexer assignment adds or replaces the entry, so a first add and a later update
                // take the same path.
                _workCalendars[obj.Id] = new WorkCalendarObjectInternal
                {
                    WorkCalendarObject = workCalendar,
                    Serialized = schedule.StrValue,
                };
                shedule = workCalendar.Schedule;
                return true;
            }

            WorkCalendarExceptionObjectInternal workCalendarExceptionInternal;
            if (_workException.TryGetValue(obj.Id, out workCalendarExceptionInternal))
            {
                if (workCalendarExceptionInternal.Serialized == schedule.StrValue)
                    return false;
            }
            var workCalendarException = ConvertToWorkException(obj);

            _workException[obj.Id] = new WorkCalendarExceptionObjectInternal
            {
                WorkCalendarExceptionObject = workCalendarException,
                Serialized = schedule.StrValue,
            };
            shedule = workCalendarException.Schedule;
            return true;
        }
        
        private WorkCalendarObject ConvertToWorkCalendar(INObject obj)
        {
            var result = new WorkCalendarObject();
            // The schedule attribute is converted to a string and deserialized as a WorkCalendar,
            // with the _isTimeLocal flag passed through.
            result.Schedule = ScheduleSerializer.Deserialize<WorkCalendar>((string) obj.Attributes["schedule"], _isTimeLocal);
            result.ObjectId = obj.Id;
            result.Created = obj.Created;
            result.TypeId = obj.TypeId;
            return result;
        }

        private WorkCalendarExceptionObject ConvertToWorkException(INObject obj)
        {
            var result = new WorkCalendarExceptionObject();
            result.Schedule = ScheduleSerializer.Deserialize<WorkCalendarException>((string) obj.Attributes["schedule"], _isTimeLocal);
            result.ObjectId = obj.Id;
            result.Created = obj.Created;
            result.TypeId = obj.TypeId;
            return result;
        }
    }
}
