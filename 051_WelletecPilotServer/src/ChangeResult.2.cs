/*
 * Pairs a resulting changeset with the results of any snapshot deletions done alongside it.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public class ChangeResult
    {
        public DChangeset Changeset { get; }

        public IReadOnlyCollection<SnapshotsDeletionResult> SnapshotsDeletionResults { get; }

        public ChangeResult(DChangeset changeset, IReadOnlyCollection<SnapshotsDeletionResult> snapshotsDeletionResults)
        {
            Changeset = changeset;
            // A null collection becomes an empty array, so callers can always enumerate
            // SnapshotsDeletionResults.
            SnapshotsDeletionResults = snapshotsDeletionResults ?? new SnapshotsDeletionResult[0];
        }
    }
}
