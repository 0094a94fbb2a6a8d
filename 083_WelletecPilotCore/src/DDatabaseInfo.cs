/*
 * A protobuf-serialisable summary of a database. It holds the metadata and database versions, the
 * last changeset, a person, the database id, two int-to-ushort maps and the last person and org
 * unit change numbers.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DDatabaseInfo
    {
        [ProtoMember(1)]
        public long MetadataVersion { get; set; }

        [ProtoMember(2)]
        public DChangeset LastChangeset { get; set; }

        [ProtoMember(3)]
        public DPerson Person { get; set; }

        [ProtoMember(4)]
        public Guid DatabaseId { get; set; }

        [ProtoMember(5)]
        public long DatabaseVersion { get; set; }

        [ProtoMember(6)]
        public Dictionary<int, ushort> People { get; private set; }

        [ProtoMember(7)]
        public Dictionary<int, ushort> OrganisationUnits { get; private set; }

        /// <summary>
        /// The last people and org unit change numbers a client syncs from.
        /// </summary>
        [ProtoMember(8)]
        public long LastPersonChange { get; set; }

        [ProtoMember(9)]
        public long LastOrgUnitChange { get; set; }

        /// <summary>
        /// Both dictionaries have private setters, so the constructor creates them empty and
        /// callers fill them in place.
        /// </summary>
        public DDatabaseInfo()
        {
            People = new Dictionary<int, ushort>();
            OrganisationUnits = new Dictionary<int, ushort>();
        }
    }
}
