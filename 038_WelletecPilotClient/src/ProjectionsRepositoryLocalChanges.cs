/*
 * Tracks locally registered changesets and the per-object changes they carry, so pending changes
 * can be laid over objects read from the repository. Changes are indexed by object id
 * (change.New.Id), then by changeset identity, with at most one change per object per changeset.
 * Changeset bodies are kept separately so GetChangesetData can map a change back to its changeset.
 * Re-adding or removing a changeset invalidates its identity in the shared ChangeApplyCache before
 * the index is rebuilt or pruned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;


namespace Welletec.Pilot.Client
{
    public class ProjectionsRepositoryLocalChanges
    {
        private readonly HashSet<Guid> _registeredChangesets = new HashSet<Guid>();
        private readonly Dictionary<Guid, INChangesetData> _changesets = new Dictionary<Guid, INChangesetData>();
        private readonly Dictionary<Guid, Dictionary<Guid, ObjectChange>> _changes = new Dictionary<Guid, Dictionary<Guid, ObjectChange>>();
        private readonly ChangeApplyCache _changeApplyCache = new ChangeApplyCache();

        public void AddChangeset(INChangesetData changeset)
        {
            // Add returning false means this identity was seen before. Its cache entries and old
            // per-object entries are cleared so the new version replaces the old instead of
            // merging with it.
            if (!_registeredChangesets.Add(changeset.Identity))
            {
                _changeApplyCache.InvalidateIdentity(changeset.Identity);
                var emptied = new List<Guid>();
                foreach (var item in _changes)
                {
                    if (item.Value.Remove(changeset.Identity) && !item.Value.Any())
                        emptied.Add(item.Key);
                }
                foreach (var emptiedId in emptied)
                    _changes.Remove(emptiedId);
            }

            _changesets[changeset.Identity] = changeset;

            // If one changeset holds two changes to the same object, the later one overwrites the
            // earlier in objChanges.
            foreach (var change in changeset.Changes)
            {
                var objId = change.New.Id;
                Dictionary<Guid, ObjectChange> objChanges;
                if (!_changes.TryGetValue(objId, out objChanges))
                {
                    objChanges = new Dictionary<Guid, ObjectChange>();
                    _changes[objId] = objChanges;
                }
                // Entries for objects dropped from a re-added changeset were removed above.
                objChanges[changeset.Identity] = new ObjectChange(changeset.Identity, change);
            }
        }

        public bool IsRegistered(Guid changesetId)
        {
            return _registeredChangesets.Contains(changesetId);
        }

        /// <summary>
        /// Because this is an iterator, nothing runs until the result is enumerated. It yields each
        /// object id that lost a change from this changeset, and emptied object entries are pruned
        /// only after enumeration finishes.
        /// </summary>
        public IEnumerable<Guid> RemoveChangeset(Guid changesetId)
        {
            _registeredChangesets.Remove(changesetId);
            _changes.Remove(changesetId);
            _changeApplyCache.InvalidateIdentity(changesetId);

            var toRemove = new List<Guid>();
            foreach (var item in _changes)
            {
                if (item.Value.Remove(changesetId))
                {
                    if (!item.Value.Any())
                        toRemove.Add(item.Key);
                    yield return item.Key;
                }
            }

            foreach (var item in toRemove)
                _changes.Remove(item);
        }

        /// <summary>
        /// An object with no pending change comes back as the same source instance. Otherwise all
        /// its changes go to a LoggingChangeApplyCache built over the shared cache, with
        /// GetChangesetData as its lookup.
        /// </summary>
        public INObject ApplyChanges(Guid objId, INObject source, Func<Guid, INObject> loadPluginObject)
        {
            Dictionary<Guid, ObjectChange> changes;
            if (!_changes.TryGetValue(objId, out changes))
                return source;
            var cache = new LoggingChangeApplyCache(_changeApplyCache, loadPluginObject, GetChangesetData);
            return cache.Apply(objId, source, changes.Values);
        }

        private INChangesetData GetChangesetData(INChange change)
        {
            // Matches by reference, so this only finds INChange instances stored by AddChangeset,
            // not equal copies.
            var changeSetId = _changes[change.New.Id].First(x => ReferenceEquals(x.Value.Change, change)).Key;
            return _changesets[changeSetId];
        }
    }
}
