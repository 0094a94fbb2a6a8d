using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// A user found in an LDAP directory, with the attributes mapped by the LDAP parameters.
    /// </summary>
    [ProtoContract]
    public class LdapUser
    {
        public LdapUser()
        {
            // Get-only list: protobuf-net fills the one created here.
            OrgUnits = new List<string>();
        }

        [ProtoMember(1)]
        public string UidLogin { get; set; }

        /// <summary>
        /// Distinguished name of the entry.
        /// </summary>
        [ProtoMember(2)]
        public string UidDn { get; set; }

        [ProtoMember(3)]
        public string FullName { get; set; }

        [ProtoMember(4)]
        public string DisplayName { get; set; }

        [ProtoMember(5)]
        public string Email { get; set; }

        [ProtoMember(6)]
        public string Phone { get; set; }

        [ProtoMember(7)]
        public AccountStates AccountState { get; set; }

        [ProtoMember(8)]
        public List<string> OrgUnits { get; }

        /// <summary>
        /// A new person for importing this user. FullNameOverride is set only for a non-empty
        /// FullName; an inactive account gives an inactive person.
        /// </summary>
        public DPerson AsPerson()
        {
            var person = new DPerson
            {
                Login = UidLogin,
                DisplayName = DisplayName,
                UidDn = UidDn,
                Email = Email,
                Phone = Phone,
                AccountState = AccountState
            };
            if (!string.IsNullOrEmpty(FullName))
                person.FullNameOverride = FullName;
            if (AccountState == AccountStates.Inactive)
                person.IsInactive = true;
            return person;
        }
    }
}
