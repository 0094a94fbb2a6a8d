/*
 * Wraps a private clone of a DPerson and exposes the account, contact and organisation fields
 * read-only.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Read-only view of a person. It keeps its own copy of the source, so later changes to the
    /// DPerson it was built from are not seen.
    /// </summary>
    public class NPerson : INPerson
    {
        private readonly DPerson _person;

        public NPerson(DPerson source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            // A null source throws before anything is copied. Otherwise this clone is the only
            // data the instance reads.
            _person = source.Clone();
        }

        public int Id => _person.Id;
        public bool IsInactive => _person.IsInactive;
        public string DisplayName => _person.DisplayName;
        public string FullName => _person.FullName;
        public string FullNameOverride => _person.FullNameOverride;
        /// <summary>
        /// Positions, Groups, BossOf and AllOrgUnits come straight from the held copy, typed only
        /// as read-only sequences.
        /// </summary>
        public IReadOnlyList<int> Positions => _person.Positions;
        public IReadOnlyList<int> Groups => _person.Groups;
        public IReadOnlyList<int> BossOf => _person.BossOf;
        public IEnumerable<int> AllOrgUnits => _person.AllOrgUnits;
        public string Comment => _person.Comment;
        public string ServiceInfo => _person.ServiceInfo;
        public string Email => _person.Email;
        public string Phone => _person.Phone;
        public bool IsDeleted => _person.IsDeleted;
        public bool IsAdmin => _person.IsAdmin;
        public long LastChange => _person.LastChange;
        public string AllowedIp => _person.AllowedIp;
        public AccountStates AccountState => _person.AccountState;
        public DateTime CreatedUtc => _person.CreatedUtc;
        public string TimeZone => _person.TimeZone;
        public string IdpId => _person.IdpId;
        public string Login => _person.Login;
        public string Sid => _person.Sid;
        public string UidDn => _person.UidDn;

        /// <summary>
        /// Dto returns the held copy itself, so every call gives the same instance. Clone is the
        /// way to get an editable person that is separate from this one.
        /// </summary>
        public DPerson Dto => _person;

        public DPerson Clone()
        {
            return _person.Clone();
        }

        /// <summary>
        /// Equality and hashing delegate to DPerson on the held copies, which makes the two
        /// consistent for dictionaries and sets.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as NPerson;
            return other != null && _person.Equals(other._person);
        }

        public override int GetHashCode()
        {
            return _person.GetHashCode();
        }

        /// <summary>
        /// ToString gives the display name, not the full name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
