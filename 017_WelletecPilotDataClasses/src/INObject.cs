/*
 * Read-only view of a stored object: identity, type, parent, last change number, children,
 * relations, subscribers, attribute values keyed by name, current and earlier file snapshots,
 * creation and modification authorship, access records, state, secret info, context and history
 * item ids, with a DObject available through both Dto and Clone.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INObject : IProvideDto<DObject>, IClonableTo<DObject>
    {
        Guid Id { get; }

        int TypeId { get; }

        Guid ParentId { get; }

        long LastChange { get; }

        IReadOnlyList<DChild> Children { get; }

        IReadOnlyList<DRelation> Relations { get; }

        IReadOnlyCollection<int> Subscribers { get; }

        IReadOnlyDictionary<string, DValue> Attributes { get; }

        INFilesSnapshot ActualFileSnapshot { get; }
    
        IReadOnlyList<INFilesSnapshot> PreviousFileSnapshots { get; }

        DateTime Created { get; }

        int CreatorId { get; }

        int ModifiedBy { get; }
        
        DateTime ModifiedDate { get; }

        IReadOnlyList<AccessRecord> Access { get; }

        INStateInfo StateInfo { get; }

        SecretInfo SecretInfo { get; }
        IReadOnlyList<Guid> Context { get; }
        IReadOnlyList<Guid> HistoryItems { get; }
    }
}
