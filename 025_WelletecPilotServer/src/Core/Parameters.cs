/*
 * Names the directory attributes, search scope, filter and result limit used to read user entries,
 * with defaults set in the constructor. The class is serialized both as XML attributes and as a
 * protobuf-net contract.
 */
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.Server.Core
{
    [ProtoContract]
    public class Parameters
    {
        /// <summary>
        /// Gives a new Parameters a MaxSearchResults of 1000.
        /// </summary>
        public const int DEFAULT_MAX_SEARCH_RESULTS = 1000;

        public Parameters()
        {
            // DisplayName and FullName both default to the same attribute, cn.
            Login = "uid";
            DisplayName = "cn";
            FullName = "cn";
            Position = "title";
            Mail = "mail";
            Phone = "telephoneNumber";
            Scope = LdapScope.Sub;
            AccountLock = "nsAccountLock";
            Filter = string.Empty;
            DistinguishedName = "DistinguishedName";
            MaxSearchResults = DEFAULT_MAX_SEARCH_RESULTS;
        }

        /// <summary>
        /// Tags 1 to 11 identify each property on the wire, so renumbering any of them breaks
        /// reading data stored earlier.
        /// </summary>
        [XmlAttribute]
        [ProtoMember(1)]
        public string Login { get; set; }

        [XmlAttribute]
        [ProtoMember(2)]
        public string DisplayName { get; set; }

        [XmlAttribute]
        [ProtoMember(3)]
        public string FullName { get; set; }

        [XmlAttribute]
        [ProtoMember(4)]
        public string Position { get; set; }

        [XmlAttribute]
        [ProtoMember(5)]
        public string Mail { get; set; }

        [XmlAttribute]
        [ProtoMember(6)]
        public string Phone { get; set; }

        [XmlAttribute]
        [ProtoMember(7)]
        public string AccountLock { get; set; }

        /// <summary>
        /// Written even when zero (Base), since the constructor's default is not zero.
        /// </summary>
        [XmlAttribute]
        [ProtoMember(8, IsRequired = true)]
        public LdapScope Scope { get; set; }

        [XmlAttribute]
        [ProtoMember(9)]
        public string Filter { get; set; }

        [XmlAttribute]
        [ProtoMember(10)]
        public string DistinguishedName { get; set; }

        /// <summary>
        /// Written even when zero, since the constructor's default is not zero.
        /// </summary>
        [XmlAttribute]
        [ProtoMember(11, IsRequired = true)]
        public int MaxSearchResults { get; set; }
    }
}
