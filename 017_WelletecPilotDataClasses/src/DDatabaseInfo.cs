using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// What a client learns about a database when it connects: its id and versions, the last
    /// changeset, and the last people and org unit change numbers to sync from.
    /// </summary>
    [ProtoContract]
    public class DDatabaseInfo
    {
        [ProtoMember(1)]
        public long MetadataVersion { get; set; }

        [ProtoMember(2)]
        public DChangeset LastChangeset { get; set; }

        /// <summary>
        /// The person who connected.
        /// </summary>
        [ProtoMember(3)]
        public DPerson Person { get; set; }

        [ProtoMember(4)]
        public Guid DatabaseId { get; set; }

        [ProtoMember(5)]
        public long DatabaseVersion { get; set; }

        [ProtoMember(6)]
        public long LastPersonChange { get; set; }

        [ProtoMember(7)]
        public long LastOrgUnitChange { get; set; }
    }
}
