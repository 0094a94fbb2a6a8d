/*
 * Capacity request naming one database. Its response lists DFileArchiveCapacityEntry items, each
 * pairing a FileArchiveId with a 64-bit FileCount.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchivesCapacityRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveCapacityEntry
    {
        [ProtoMember(1)]
        public Guid FileArchiveId { get; set; }

        [ProtoMember(2)]
        public long FileCount { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchivesCapacityResponse
    {
        /// <summary>
        /// Starts empty, so a response with no entries deserializes to an empty list rather than
        /// null.
        /// </summary>
        [ProtoMember(1)]
        public List<DFileArchiveCapacityEntry> FileArchives { get; set; } = new List<DFileArchiveCapacityEntry>();
    }
}
