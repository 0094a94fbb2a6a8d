/*
 * Groups LDAP search settings as a protobuf-net contract: nine strings, a Scope of type LdapScope,
 * and an integer limit. It has no constructor or validation, so every value is whatever the caller
 * or deserializer assigned.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class LdapParameters
    {
        [ProtoMember(1)]
        public string Login { get; set; }

        [ProtoMember(2)]
        public string DisplayName { get; set; }

        [ProtoMember(3)]
        public string Position { get; set; }

        [ProtoMember(4)]
        public string Mail { get; set; }

        [ProtoMember(5)]
        public string Phone { get; set; }


        [ProtoMember(6)]
        public string AccountLock { get; set; }

        [ProtoMember(7)]
        public LdapScope Scope { get; set; }

        [ProtoMember(8)]
        public string Filter { get; set; }

        [ProtoMember(9)]
        public string DistinguishedName { get; set; }

        /// <summary>
        /// An unset value stays at zero. This class gives zero no special meaning and enforces no
        /// range.
        /// </summary>
        [ProtoMember(10)]
        public int MaxSearchResults { get; set; }
        
        /// <summary>
        /// Tag 11 follows the other ten, and any new property needs a tag not yet used in this
        /// class.
        /// </summary>
        [ProtoMember(11)]
        public string FullName {  get; set; }

    }
}
