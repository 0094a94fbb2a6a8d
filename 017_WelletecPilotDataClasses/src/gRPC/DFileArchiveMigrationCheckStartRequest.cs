/*
 * Start request for a file migration check, with an empty response. It carries the database,
 * SourceFileArchiveId, a From and To DateTime pair, the All and Actual flags, an ExtensionMask
 * string and a ParentObjectId at tags 1 to 8. It has no target archive, so its filter fields sit
 * one tag lower than those in DFileArchiveMigrationStartRequest.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileMigrationCheckStartRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public Guid SourceFileArchiveId { get; set; }

        [ProtoMember(3)]
        public DateTime From { get; set; }

        [ProtoMember(4)]
        public DateTime To { get; set; }

        [ProtoMember(5)]
        public bool All { get; set; }

        [ProtoMember(6)]
        public bool Actual { get; set; }

        [ProtoMember(7)]
        public string ExtensionMask { get; set; }

        [ProtoMember(8)]
        public Guid ParentObjectId { get; set; }
    }

    [ProtoContract]
    public sealed class DFileMigrationCheckStartResponse
    {
    }
}
