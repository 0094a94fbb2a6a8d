/*
 * Builds the two kinds of IAccessSubject that access checks match against org units. A person
 * subject matches any unit in the person's AllOrgUnits and reports the person's own deleted and
 * admin flags. A position subject matches the units that the position belongs to, as
 * OrgUnitUtils.BelongsTo decides over the given org-unit map, and it is never deleted or admin.
 * Both types define value equality, so equal subjects compare equal and can serve as keys.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public static class AccessSubject
    {
        public static IAccessSubject ByPerson(INPerson person) => new PersonAccessSubject(person);

        public static IAccessSubject ByPosition(int positionId,
            IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits) => new PositionAccessSubject(positionId,
            organisationUnits);

        private class PersonAccessSubject : IAccessSubject
        {
            private readonly INPerson _person;

            public PersonAccessSubject(INPerson person)
            {
                // A null person is rejected here, so the members below read _person without
                // checks.
                _person = person ?? throw new ArgumentNullException(nameof(person));
            }

            public bool IsDeleted => _person.IsDeleted;

            public bool IsAdmin => _person.IsAdmin;

            public bool IsMatch(int orgUnitId)
            {
                return _person.AllOrgUnits.AsHashSet().Contains(orgUnitId);
            }

            private bool Equals(PersonAccessSubject other)
            {
                // Two person subjects are equal when their INPerson objects are equal by the
                // person's own Equals.
                return Equals(_person, other._person);
            }

            public override bool Equals(object obj)
            {
                if (obj is null) return false;
                if (ReferenceEquals(this, obj)) return true;
                // The exact-type check keeps a subject from equalling another IAccessSubject
                // implementation.
                return obj.GetType() == GetType() && Equals((PersonAccessSubject) obj);
            }

            public override int GetHashCode()
            {
                return _person != null ? _person.GetHashCode() : 0;
            }
        }

        private class PositionAccessSubject : IAccessSubject
        {
            private readonly int _positionId;
            private readonly IReadOnlyDictionary<int, INOrganisationUnit> _organisationUnits;

            public PositionAccessSubject(int positionId,
                IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits)
            {
                _positionId = positionId;
                // The map is kept by reference and read on every IsMatch call, so matching uses
                // its contents at call time.
                _organisationUnits = organisationUnits;
            }

            public bool IsDeleted => false;

            public bool IsAdmin => false;

            public bool IsMatch(int orgUnitId)
            {
                return OrgUnitUtils.BelongsTo(_positionId, orgUnitId, _organisationUnits);
            }

            protected bool Equals(PositionAccessSubject other)
            {
                // Equality needs the same position id and maps that are equal by the map object's
                // Equals.
                return _positionId == other._positionId && Equals(_organisationUnits, other._organisationUnits);
            }

            public override bool Equals(object obj)
            {
                if (obj is null) return false;
                if (ReferenceEquals(this, obj)) return true;
                return obj.GetType() == GetType() && Equals((PositionAccessSubject) obj);
            }

            public override int GetHashCode()
            {
                return (_positionId * 397) ^ (_organisationUnits != null ? _organisationUnits.GetHashCode() : 0);
            }
        }
    }
}
