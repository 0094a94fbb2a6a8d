/*
 * Wraps a private clone of a DObject. The state info, the actual file snapshot and the previous
 * snapshots are wrapped once, at construction, from that clone, and all other members read the
 * clone directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Read-only view of a stored object. It keeps its own copy of the source, so later changes to
    /// the DObject it was built from are not seen; DObject() hands out a new editable copy.
    /// </summary>
    public class NObject : INObject
    {
        private readonly DObject _object;
        private readonly NStateInfo _stateInfo;
        private readonly NFilesSnapshot _actualFileSnapshot;
        private readonly ReadOnlyCollection<INFilesSnapshot> _previousFileSnapshots;

        public NObject(DObject source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Everything below reads from this clone, never from the source.
            _object = source.Clone();
            // Missing state info or a missing actual snapshot stays null. A null previous list
            // becomes an empty one.
            _stateInfo = _object.StateInfo == null ? null : new NStateInfo(_object.StateInfo);
            _actualFileSnapshot = _object.ActualFileSnapshot == null ? null : new NFilesSnapshot(_object.ActualFileSnapshot);
            _previousFileSnapshots = new ReadOnlyCollection<INFilesSnapshot>(
                (_object.PreviousFileSnapshots ?? Enumerable.Empty<DFilesSnapshot>())
                    .Select(s => (INFilesSnapshot)new NFilesSnapshot(s))
                    .ToList());
        }

        public Guid Id => _object.Id;
        public int TypeId => _object.TypeId;
        public Guid ParentId => _object.ParentId;
        public long LastChange => _object.LastChange;
        /// <summary>
        /// The lists and the dictionary come straight from the held copy, typed only as read-only
        /// views.
        /// </summary>
        public IReadOnlyList<DChild> Children => _object.Children;
        public IReadOnlyList<DRelation> Relations => _object.Relations;
        public IReadOnlyCollection<int> Subscribers => _object.Subscribers;
        public int CreatorId => _object.CreatorId;
        public IReadOnlyDictionary<string, DValue> Attributes => _object.Attributes;
        public INFilesSnapshot ActualFileSnapshot => _actualFileSnapshot;
        public IReadOnlyList<INFilesSnapshot> PreviousFileSnapshots => _previousFileSnapshots;
        public DateTime Created => _object.Created;
        public IReadOnlyList<AccessRecord> Access => _object.Access;
        public INStateInfo StateInfo => _stateInfo;
        public SecretInfo SecretInfo => _object.SecretInfo;
        public IReadOnlyList<Guid> Context => _object.Context;
        public int ModifiedBy => _object.ModifiedBy;
        public DateTime ModifiedDate => _object.ModifiedDate;
        public IReadOnlyList<Guid> HistoryItems => _object.HistoryItems;

        /// <summary>
        /// Dto returns the held copy itself, which is the same instance on every call. Clone and
        /// DObject both give a new independent copy.
        /// </summary>
        public DObject Dto => _object;

        public DObject Clone()
        {
            return _object.Clone();
        }

        public DObject DObject()
        {
            return _object.Clone();
        }

        /// <summary>
        /// Equality and the hash code follow DObject.Equals and DObject.GetHashCode on the held
        /// copies.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as NObject;
            return other != null && _object.Equals(other._object);
        }

        public override int GetHashCode()
        {
            return _object.GetHashCode();
        }
    }
}
