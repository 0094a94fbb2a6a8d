/*
 * Start request for migration between two file archives, with an empty response. Besides
 * SourceFileArchiveId and TargetFileArchiveId, it carries the filter fields of
 * DFileMigrationCheckStartRequest (From, To, All, Actual, ExtensionMask and ParentObjectId). Here
 * they sit at tags 4 to 9, one higher than in that message, so neither message can be decoded as
 * the other.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveMigrationStartRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public Guid SourceFileArchiveId { get; set; }

        [ProtoMember(3)]
        public Guid TargetFileArchiveId { get; set; }

        [ProtoMember(4)]
        public DateTime From { get; set; }

        [ProtoMember(5)]
        public DateTime To { get; set; }

        [ProtoMember(6)]
        public bool All { get; set; }

        [ProtoMember(7)]
        public bool Actual { get; set; }

        [ProtoMember(8)]
        public string ExtensionMask { get; set; }

        [ProtoMember(9)]
        public Guid ParentObjectId { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveMigrationStartResponse
    {
    }
}
