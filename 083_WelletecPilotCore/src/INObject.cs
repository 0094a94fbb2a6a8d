/*
 * Read-only view of an object: type, parent, creator, last change number, children, relations,
 * subscribers, attributes keyed by name, current and earlier file snapshots, access records,
 * state, secret info and context Guids; it yields a DObject through either the DTO or Clone.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface INObject : IProvideDto<DObject>, IClonableTo<DObject>
    {
        Guid Id { get; }
        int TypeId { get; }
        Guid ParentId { get; }
        long LastChange { get; }
        IReadOnlyList<DChild> Children { get; }
        IReadOnlyList<DRelation> Relations { get; }
        IEnumerable<int> Subscribers { get; }
        int CreatorId { get; }
        IReadOnlyDictionary<string, DValue> Attributes { get; }
        INFilesSnapshot ActualFileSnapshot { get; }
        IReadOnlyList<INFilesSnapshot> PreviousFileSnapshots { get; }
        DateTime Created { get;  }
        IReadOnlyList<AccessRecord> Access { get; }
        INStateInfo StateInfo { get; }
        SecretInfo SecretInfo { get; }
        IReadOnlyList<Guid> Context { get; }
    }
}
