/*
 * Protobuf snapshot of a file archive check run: start time, operation state and stage, progress
 * counts, total size, error details and mismatch diagnostics.
 */
using ProtoBuf;
using System;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DFileArchiveCheckState
    {
        [ProtoMember(1)]
        public DateTime StartTime { get; set; }

        [ProtoMember(2)]
        public FileArchiveCheckOperationState State { get; set; }

        [ProtoMember(3)]
        public long CheckedCount { get; set; }

        [ProtoMember(4)]
        public long TotalCount { get; set; }

        [ProtoMember(5)]
        public long ErrorsCount { get; set; }

        [ProtoMember(6)]
        public string Error { get; set; }

        /// <summary>
        /// HasErrors is stored on its own and is not computed from ErrorsCount or Error, so it is
        /// only as accurate as the sender makes it.
        /// </summary>
        [ProtoMember(7)]
        public bool HasErrors { get; set; }

        [ProtoMember(8)]
        public long TotalSize { get; set; }

        [ProtoMember(9)]
        public long MatchedCount { get; set; }

        [ProtoMember(10)]
        public FileArchiveMigrationDiagnostics MismatchInfo { get; set; }

        [ProtoMember(11)]
        public string Stage { get; set; }
    }
}
