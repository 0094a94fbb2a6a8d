/*
 * Immutable record of an object's identifier and the number of its deleted snapshots, both fixed
 * by the constructor.
 */
using System;

namespace Welletec.Pilot.Server
{
    public class SnapshotsDeletionResult
    {
        public Guid ObjectId { get; }
        public int DeletedSnapshotsCount { get; }

        public SnapshotsDeletionResult(Guid objectId, int deletedSnapshotsCount)
        {
            ObjectId = objectId;
            DeletedSnapshotsCount = deletedSnapshotsCount;
        }
    }
}
