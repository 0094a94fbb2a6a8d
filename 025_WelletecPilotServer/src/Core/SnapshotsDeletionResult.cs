/*
 * Carries, for one object, how many of its snapshots were deleted, as a protobuf-net contract
 * whose two members serialize under field numbers 1 and 2.
 */
namespace Welletec.Pilot.Server.Core
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public class SnapshotsDeletionResult
    {
        [ProtoMember(1)]
        public Guid ObjectId { get; }

        [ProtoMember(2)]
        public int DeletedSnapshotsCount { get; }

        public SnapshotsDeletionResult(){}

        public SnapshotsDeletionResult(Guid objectId, int deletedSnapshotsCount)
        {
            this.ObjectId = objectId;
            this.DeletedSnapshotsCount = deletedSnapshotsCount;
        }
    }
}
