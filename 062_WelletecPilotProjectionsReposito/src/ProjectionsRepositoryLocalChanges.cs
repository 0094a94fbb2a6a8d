/*
 * Keeps a repository's pending local changesets in memory and overlays them on objects read from
 * storage. Changesets are indexed by identity and also by object id, where each object maps a
 * changeset identity to that changeset's ObjectChange. Both maps are kept in step under a
 * reader-writer lock: adding and removing take the write lock, and ApplyChanges takes the read
 * lock. A shared ChangeApplyCache is invalidated for an identity whenever that changeset is
 * replaced or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// Each object holds at most one ObjectChange per changeset identity, and an object with no
    /// remaining changes is removed from the per-object map.
    /// </summary>
    public class ProjectionsRepositoryLocalChanges
    {
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        private readonly Dictionary<Guid, INChangesetData> _changesets = new Dictionary<Guid, INChangesetData>();
        private readonly Dictionary<Guid, Dictionary<Guid, ObjectChange>> _changes = new Dictionary<Guid, Dictionary<Guid, ObjectChange>>();
        private readonly ChangeApplyCache _changeApplyCache = new ChangeApplyCache();

        public void AddChangeset(INChangesetData changeset)
        {
            _lock.EnterWriteLock();

            try
            {
                // Adding an identity that is already present replaces it: the old version's
                // entries are stripped first. For example, if changeset A touched objects X and Y
                // and is re-added touching only X, then Y loses its A entry, and Y is dropped if A
                // was its only entry.
                if (_changesets.ContainsKey(changeset.Identity))
                {
                    _changeApplyCache.InvalidateIdentity(changeset.Identity);
                    var emptied = new List<Guid>();
                    foreach (var obj in _changes)
                    {
                        if (obj.Value.Remove(changeset.Identity) && !obj.Value.Any())
                            emptied.Add(obj.Key);
                    }
                    // Removal happens after the loop, because changing a Dictionary while
                    // enumerating it throws.
                    foreach (var objId in emptied)
                        _changes.Remove(objId);
                }

                _changesets[changeset.Identity] = changeset;
                
                foreach (var change in changeset.Changes)
                {
                    // Changes are keyed by the id in their new state.
                    var objectId = change.New.Id;

                    if (!_changes.TryGetValue(objectId, out var objectChanges))
                    {
                        objectChanges = new Dictionary<Guid, ObjectChange>();
                        _changes[objectId] = objectChanges;
                    }

                    // Entries for objects that the new version no longer changes were removed
                    // above.
                    objectChanges[changeset.Identity] = new ObjectChange(changeset.Identity, change);
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// For an unknown id this returns false with an empty set. The affected set lists every
        /// object that lost an entry, including objects that still have changes from other
        /// changesets.
        /// </summary>
        public bool RemoveChangeset(Guid changesetId, out HashSet<Guid> affectedObjectIds)
        {
            affectedObjectIds = new HashSet<Guid>();
            _lock.EnterWriteLock();
            try
            {
                if (!_changesets.ContainsKey(changesetId))
                {
                    return false;
                }

                _changesets.Remove(changesetId);
                _changeApplyCache.InvalidateIdentity(changesetId);

                var objectIdsForRemove = new List<Guid>();
                // As in AddChangeset, emptied objects are collected during the loop and removed
                // afterwards.
                foreach (var obj in _changes)
                {
                    if (obj.Value.Remove(changesetId))
                    {
                        if (!obj.Value.Any())
                        {
                            objectIdsForRemove.Add(obj.Key);
                        }
                        affectedObjectIds.Add(obj.Key);
                    }
                }

                foreach (var objId in objectIdsForRemove)
                {
                    _changes.Remove(objId);
                }

                return true;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public INObject ApplyChanges(Guid objId, INObject source, Func<Guid, INObject> loadPluginObject)
        {
            _lock.EnterReadLock();

            try
            {
                // An object with no pending changes gets the given source instance back unchanged.
                if (!_changes.TryGetValue(objId, out var objectChanges))
                {
                    return source;
                }

                // A new logging wrapper around the shared cache is created for each call.
                // GetChangesetData is passed to it as a callback.
                var cache = new LoggingChangeApplyCache(_changeApplyCache, loadPluginObject, GetChangesetData);

                return cache.Apply(objId, source, objectChanges.Values);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        private INChangesetData GetChangesetData(INChange change)
        {
            // Finds the owning changeset by comparing each entry's Change with the given change.
            // First throws if nothing matches, and the indexer throws if the object has no
            // entries. The method takes no lock of its own.
            var changesetId = _changes[change.New.Id].First(x => x.Value.Change == change).Key;
            return _changesets[changesetId];
        }
    }
}
