/*
 * Converts a changeset record into an immutable view and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Read-only view of a changeset with its changes; keeps its own copy of the changes.
    /// </summary>
    public class NChangesetData : INChangesetData
    {
        private readonly IReadOnlyList<INChange> _changes;

        public NChangesetData(DChangesetData source)
        {
            Identity = source.Identity;
            Created = source.Created;
            CreatorId = source.CreatorId;
            Reason = source.Reason;
            Source = source.Source;
            ExtensionId = source.ExtensionId;
            // The changes are copied and wrapped once, so later edits to the source list do not
            // show here.
            _changes = source.Changes.Select(c => (INChange)new NChange(c)).ToList();
        }

        public Guid Identity { get; }
        public IReadOnlyList<INChange> Changes => _changes;
        public DateTime Created { get; }
        public int CreatorId { get; }
        public string Reason { get; }
        public ChangesetDataSource Source { get; }
        public Guid? ExtensionId { get; }

        /// <summary>
        /// Each read builds a new record from the stored fields and from each change's own Dto, so
        /// callers can edit it without touching this view.
        /// </summary>
        public DChangesetData Dto => new DChangesetData(Identity, Created, CreatorId, Reason, _changes.Select(c => c.Dto), Source, ExtensionId);
    }
}
