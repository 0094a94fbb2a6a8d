/*
 * Snapshot deletion context: the object id and the number of snapshots deleted.
 */
using System;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface ISnapshotContext : IBaseEventContext
    {
        Guid ObjectId { get; }

        int DeletedSnapshotsCount { get; }
    }
}
