/*
 * Pairs a changeset with the results of snapshot deletions made for it. A null deletion list is
 * replaced by an empty array, so readers never get null.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System.Collections.Generic;

namespace Welletec.Pilot.Server
{
    public class ChangeResult
    {
        public DChangeset Changeset { get; }
        
        public IReadOnlyCollection<SnapshotsDeletionResult> SnapshotsDeletionResults { get; }

        public ChangeResult(DChangeset changeset, IReadOnlyCollection<SnapshotsDeletionResult> snapshotsDeletionResults)
        {
            Changeset = changeset;
            SnapshotsDeletionResults = snapshotsDeletionResults ?? System.Array.Empty<SnapshotsDeletionResult>();
        }
    }
}
