/*
 * An immutable bundle of what one database change produced: the changeset, its changes, the merged
 * changes, the file bodies to delete and the snapshot deletion outcomes.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public class DatabaseChangeResult
    {
        public INChangeset Changeset { get; }

        public IReadOnlyCollection<INChange> Changes { get; }

        public IReadOnlyCollection<DChange> MergedChanges { get; }

        public IReadOnlyCollection<Guid> FileBodiesToDelete { get; }

        public IReadOnlyCollection<SnapshotsDeletionResult> SnapshotsDeletionResults { get; }

        /// <summary>
        /// The constructor accepts a concrete DChangeset but exposes it as INChangeset. Only
        /// SnapshotsDeletionResults is replaced by an empty array when null; the other collections
        /// are stored exactly as passed.
        /// </summary>
        public DatabaseChangeResult(
            DChangeset changeset,
            IReadOnlyCollection<INChange> changes,
            IReadOnlyCollection<DChange> mergedChanges,
            IReadOnlyCollection<Guid> fileBodiesToDelete,
            IReadOnlyCollection<SnapshotsDeletionResult> snapshotsDeletionResults = null)
        {
            Changeset = changeset;
            Changes = changes;
            MergedChanges = mergedChanges;
            FileBodiesToDelete = fileBodiesToDelete;
            SnapshotsDeletionResults = snapshotsDeletionResults ?? Array.Empty<SnapshotsDeletionResult>();
        }

        /// <summary>
        /// Leaves every property null, including SnapshotsDeletionResults.
        /// </summary>
        public DatabaseChangeResult() { }
    }
}
