/*
 * Accumulates the changes of one transaction under a single identity, merging repeated changes to
 * the same object so that each object ends with one change from its first old state to its latest
 * new state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client
{
    internal class TransactionChangeset
    {
        private readonly int _creatorId;
        private readonly DateTime _created;
        private readonly Guid _identity = Guid.NewGuid();
        private readonly Dictionary<Guid, DChange> _changesByObjectId = new Dictionary<Guid, DChange>();
        private readonly List<Guid> _newFileBodies = new List<Guid>();

        public TransactionChangeset(int creatorId, DateTime created)
        {
            _creatorId = creatorId;
            _created = created;
        }

        public int Count => _changesByObjectId.Count;

        public DChangesetData AddChanges(IReadOnlyList<INChange> changes, IReadOnlyList<Guid> newFileBodies)
        {
            var result = new DChangesetData(changes.Count) { Identity = _identity };
            foreach (var change in changes)
            {
                DChange dChange;
                // For example, if a first batch changed object A from v0 to v1 and a second from
                // v1 to v2, the stored change becomes v0 to v2.
                if (_changesByObjectId.TryGetValue(change.New.Id, out var oldChange))
                {
                    var newObject = Change.ApplyTo(oldChange.New, change);
                    dChange = new DChange(oldChange.Old, (DObject)newObject);
                }
                else
                {
                    dChange = change.Dto;
                }
                result.Changes.Add(dChange);
                _changesByObjectId[change.New.Id] = dChange;
            }
            _newFileBodies.AddRange(newFileBodies);

            return result;
        }

        public DChangesetData GetChangesetData()
        {
            // Returns every merged change collected so far, one per object, together with the file
            // body ids added across all batches.
            return new DChangesetData(_identity, _created, _creatorId, null, _changesByObjectId.Values.ToList(), _newFileBodies);
        }
    }
}
