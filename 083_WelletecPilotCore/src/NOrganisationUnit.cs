/*
 * Wraps a private clone of a DOrganisationUnit and exposes its members read-only.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Read-only view of an organisation unit, built from its own copy of the source.
    /// </summary>
    public class NOrganisationUnit : INOrganisationUnit
    {
        private readonly DOrganisationUnit _unit;

        public NOrganisationUnit(DOrganisationUnit source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            // Cloning keeps later edits to the caller's unit from showing through.
            _unit = source.Clone();
        }

        public int Id => _unit.Id;
        public string Title => _unit.Title;
        public DataClasses.OrgUnitKind Kind => _unit.Kind;
        public bool IsDeleted => _unit.IsDeleted;
        public bool IsBoss => _unit.IsBoss;
        public bool IsCanceled => _unit.IsCanceled;
        public int ParentId => _unit.ParentId;
        /// <summary>
        /// The id lists come straight from the held copy.
        /// </summary>
        public IReadOnlyList<int> Children => _unit.Children;
        public long LastChange => _unit.LastChange;
        public int Person => _unit.Person;
        public IReadOnlyList<int> VicePersons => _unit.VicePersons;
        public IReadOnlyList<int> PermanentVicePersons => _unit.PermanentVicePersons;
        public IReadOnlyList<int> GroupPersons => _unit.GroupPersons;

        /// <summary>
        /// Dto gives the held copy itself, which is the same instance every time. Clone gives a new
        /// one on each call.
        /// </summary>
        public DOrganisationUnit Dto => _unit;

        public DOrganisationUnit Clone()
        {
            return _unit.Clone();
        }

        /// <summary>
        /// Two wrappers are equal when their held units are equal by DOrganisationUnit.Equals, and
        /// hashing uses the same copy.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as NOrganisationUnit;
            return other != null && _unit.Equals(other._unit);
        }

        public override int GetHashCode()
        {
            return _unit.GetHashCode();
        }

        /// <summary>
        /// ToString gives the title, for example in lists that show the unit directly.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
