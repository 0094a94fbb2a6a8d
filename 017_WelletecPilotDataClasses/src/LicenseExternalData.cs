/*
 * Protobuf contracts for license details: OrganizationInfo holds the licensee's name, Inn, address
 * and contact text, and LicenseExternalData pairs it with a validity date and status flags.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class OrganizationInfo
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public string Inn { get; set; }

        [ProtoMember(3)]
        public string Address { get; set; }

        [ProtoMember(4)]
        public string ContactInfo { get; set; }

        /// <summary>
        /// The parameterless constructor lets protobuf-net create the object before filling its
        /// members.
        /// </summary>
        public OrganizationInfo() { }

        /// <summary>
        /// Assigns the four strings in order; the last parameter, contacts, goes to ContactInfo.
        /// </summary>
        public OrganizationInfo(string name, string inn, string address, string contacts)
        {
            Name = name;
            Inn = inn;
            Address = address;
            ContactInfo = contacts;
        }
    }

    [ProtoContract]
    public class LicenseExternalData
    {
        [ProtoMember(1)]
        public OrganizationInfo OrganizationInfo { get; set; }

        /// <summary>
        /// A stored flag, not derived from ValidTo here.
        /// </summary>
        [ProtoMember(2)]
        public bool IsExpired { get; set; }

        /// <summary>
        /// Nullable, so an absent value stays distinct from false.
        /// </summary>
        [ProtoMember(3)]
        public bool? NonCommercialUsage { get; set; }

        [ProtoMember(4)]
        public DateTime ValidTo { get; set; }

        [ProtoMember(5)]
        public bool IsFreeLicense { get; set; }

        [ProtoMember(6)]
        public bool IsTrial { get; set; }

        [ProtoMember(7)]
        public bool IsDamaged { get; set; }

        [ProtoMember(8)]
        public bool IsTemporary { get; set; }

        [ProtoMember(9)]
        public bool IsCorrupted { get; set; }
    }
}
