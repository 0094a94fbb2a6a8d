/*
 * Orders schedules by how closely they apply to one org unit and an optional person. The first
 * tie-breaker is whether a schedule lists the person, the second is how far up the org unit's
 * parent chain the nearest listed unit sits, and the last is creation time.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public abstract class CalendarComparerBase
    {
        protected readonly INPerson _person;
        protected readonly INOrganisationUnit _orgUnit;
        protected readonly IDatabaseBackend _backend;

        public CalendarComparerBase(IDatabaseBackend backend, INOrganisationUnit orgUnit, INPerson person = null)
        {
            _backend = backend;
            _orgUnit = orgUnit;
            _person = person;
        }

        protected int CompareByOrgUnit(List<int> orgUnits1, List<int> orgUnits2)
        {
            var distance1 = GetDistance(orgUnits1);
            var distance2 = GetDistance(orgUnits2);
            // A nearer unit gives a larger result. For example, distance1 = 0 and distance2 = 3
            // returns 3, so s1 sorts after s2. Both distances being int.MaxValue gives 0, and
            // because both values are non-negative the subtraction cannot overflow.
            return distance2 - distance1;
        }

        protected int CompareByPeople(List<int> people1, List<int> people2)
        {
            // _person is dereferenced without a check, so callers reach this only when a person
            // was given.
            var value1 = people1 != null && people1.Contains(_person.Id) ? 1 : 0;
            var value2 = people2 != null && people2.Contains(_person.Id) ? 1 : 0;
            // A schedule that lists the person returns 1, so it sorts after one that does not.
            return value1 - value2;
        }

        private int GetDistance(List<int> orgUnits)
        {
            // A null or empty list ranks the same as a chain with no match.
            if (orgUnits == null || !orgUnits.Any())
                return int.MaxValue;
            int distance = 0;
            var orgUnit = _orgUnit;
            while (true)
            {
                if (orgUnits.Contains(orgUnit.Id))
                    return distance;
                // ParentId -1 ends the walk at the root. Each step up costs one backend lookup.
                if (orgUnit.ParentId == -1)
                    return int.MaxValue;
                orgUnit = _backend.GetOrganisationUnit(orgUnit.ParentId);
                distance++;
            }
        }
    }

    public class WorkCalendarObjectComparer : CalendarComparerBase, IComparer<IWorkCalendarObject>
    {
        public WorkCalendarObjectComparer(IDatabaseBackend backend, INOrganisationUnit orgUnit, INPerson person = null)
            : base(backend, orgUnit, person)
        {
        }

        public int Compare(IWorkCalendarObject s1, IWorkCalendarObject s2)
        {
            if (s1.Equals(s2))
                return 0;
            if (_person != null)
            {
                int compare = CompareByPeople(s1.Schedule.People, s2.Schedule.People);
                if (compare != 0)
                    return compare;
            }
            int orgCompare = CompareByOrgUnit(s1.Schedule.OrgUnits, s2.Schedule.OrgUnits);
            if (orgCompare != 0)
                return orgCompare;

            // When earlier keys tie, the older schedule comes first. Ascending sorts therefore
            // place the most specific schedule last.
            return s1.Created.CompareTo(s2.Created);
        }
    }

    public class WorkCalendarExceptionObjectComparer : CalendarComparerBase, IComparer<IWorkCalendarExceptionObject>
    {
        public WorkCalendarExceptionObjectComparer(IDatabaseBackend backend, INOrganisationUnit orgUnit, INPerson person = null)
            : base(backend, orgUnit, person)
        {
        }

        public int Compare(IWorkCalendarExceptionObject s1, IWorkCalendarExceptionObject s2)
        {
            if (s1.Equals(s2))
                return 0;
            if (_person != null)
            {
                // The ordering is the same as in WorkCalendarObjectComparer, applied to exception
                // schedules.
                int compare = CompareByPeople(s1.Schedule.People, s2.Schedule.People);
                if (compare != 0)
                    return compare;
            }
            int orgCompare = CompareByOrgUnit(s1.Schedule.OrgUnits, s2.Schedule.OrgUnits);
            if (orgCompare != 0)
                return orgCompare;

            return s1.Created.CompareTo(s2.Created);
        }        
    }
}
