/*
 * Accumulates one transaction's changes into a single changeset whose identity is fixed at
 * construction, keeping one merged change per object. AddChanges returns the merged changes for
 * one batch, while GetChangesetData returns everything accumulated so far.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class TransactionChangeset
    {
        private readonly int _creatorId;

        private readonly Guid _identity = Guid.NewGuid();
        private readonly DateTime _created;

        private readonly ConcurrentDictionary<Guid, DChange> _changesByObjectId = new ConcurrentDictionary<Guid, DChange>();

        public TransactionChangeset(int creatorId, DateTime created)
        {
            _creatorId = creatorId;
            _created = created;
        }

        /// <summary>
        /// Counts distinct objects, not calls or individual changes.
        /// </summary>
        public int Count => _changesByObjectId.Count;

        public DChangesetData AddChanges(IReadOnlyList<INChange> changes)
        {
            // Every batch carries the same identity, so each batch reads as a newer version of one
            // changeset.
            var data = new DChangesetData(changes.Count) {Identity = _identity};
            foreach (var change in changes)
            {
                // The first change to an object is stored as it is.
                if (!_changesByObjectId.TryGetValue(change.New.Id, out var existingDChange))
                {
                    var dtoCopy = change.Dto;
                    data.Changes.Add(dtoCopy);
                    _changesByObjectId[change.New.Id] = dtoCopy;
                    continue;
                }
                // Later changes keep the original Old state and apply the new change onto the
                // stored New state. For example, if X changes from A to B and then from B to C,
                // the stored entry goes from A to C.
                var changeDto = new DChange(existingDChange.Old, existingDChange.New.ApplyTo(change));
                data.Changes.Add(changeDto);
                _changesByObjectId[change.New.Id] = changeDto;
            }
            return data;
        }

        public DChangesetData GetChangesetData()
        {
            // Produces a native changeset from the stored per-object entries, with null for two of
            // its fields. The order of the changes is not specified by ConcurrentDictionary.
            return new DChangesetData(_identity, _created, _creatorId, null, _changesByObjectId.Values.ToList(), ChangesetDataSource.Native, null);
        }

    }
}
