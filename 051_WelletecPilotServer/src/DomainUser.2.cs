/*
 * Holds directory account attributes for one user and converts them into a DPerson, treating a
 * locked-out or disabled account as inactive.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public class DomainUser
    {
        public string AccountName { get; set; }
        public bool IsDisabled { get; set; }
        public string FullName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool IsLockout { get; set; }
        public bool IsNormalAccount { get; set; }
        public string SmAccountName { get; set; }
        public string Sid { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }

        /// <summary>
        /// Inactive when either flag is set; for example IsLockout true with IsDisabled false still
        /// gives Inactive.
        /// </summary>
        public AccountStates AccountState =>
            (IsLockout || IsDisabled) ? AccountStates.Inactive : AccountStates.Active;

        /// <summary>
        /// Description, IsNormalAccount and SmAccountName are not copied into the result.
        /// </summary>
        public DPerson AsPerson()
        {
            var person = new DPerson()
            {
                Login = AccountName,
                DisplayName = DisplayName,
                Sid = Sid,
                Email = Email,
                Phone = Phone,
                AccountState = (IsLockout || IsDisabled) ? AccountStates.Inactive : AccountStates.Active
            };

            // A null or empty FullName leaves FullNameOverride at its default.
            if (!String.IsNullOrEmpty(FullName))
                person.FullNameOverride = FullName;

            // IsInactive is only ever set to true here, so an active user keeps the DPerson
            // default.
            if (person.AccountState == AccountStates.Inactive)
                person.IsInactive = true;

            return person;
        }
    }
}
