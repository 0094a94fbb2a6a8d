/*
 * Tracks which objects still have unfinished changesets and reports each object as in sync,
 * synchronizing or in error. RegisterChangeset fills two mirror maps, one from object to changeset
 * ids and one from changeset to object ids. OnChangesetCompleted removes a changeset from both
 * maps, and OnChangesetError marks it as failed. Each of these steps passes the affected object
 * ids to the listener. SyncStateProviderThreadSafe wraps the plain class and runs every call under
 * one lock, because the plain class takes none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Data
{
    public class SyncStateProvider : ISyncStateProvider
    {
        private readonly IDataProviderListener _listener;
        /// <summary>
        /// Maps an object id to the ids of changesets that still touch it; an object with no entry
        /// counts as in sync.
        /// </summary>
        private readonly Dictionary<Guid, HashSet<Guid>> _objectChangesets = new Dictionary<Guid, HashSet<Guid>>();
        /// <summary>
        /// Maps a changeset id to the ids of the objects it changed, so completion can undo the
        /// other map.
        /// </summary>
        private readonly Dictionary<Guid, HashSet<Guid>> _changesets = new Dictionary<Guid, HashSet<Guid>>();
        /// <summary>
        /// Holds changesets that reported an error and have not completed since.
        /// </summary>
        private readonly HashSet<Guid> _identitiesWithErrors = new HashSet<Guid>();

        public SyncStateProvider(IDataProviderListener listener)
        {
            _listener = listener;
        }

        public void RegisterChangeset(INChangesetData changeset)
        {
            var ids = new List<Guid>();

            foreach (var change in changeset.Changes)
            {
                var id = change.New.Id;
                HashSet<Guid> set;
                if (!_objectChangesets.TryGetValue(id, out set))
                {
                    set = new HashSet<Guid>();
                    _objectChangesets[id] = set;
                    // Only objects that had no pending changeset are reported, because a tracked
                    // object keeps its Synchronizing or Error state. An object changed twice
                    // within one changeset is reported once, since its entry exists after the
                    // first change.
                    ids.Add(id);
                }
                set.Add(changeset.Identity);
            }

            HashSet<Guid> objects;
            // Registering the same identity again adds to its existing object set rather than
            // replacing it.
            if (!_changesets.TryGetValue(changeset.Identity, out objects))
            {
                objects = new HashSet<Guid>();
                _changesets[changeset.Identity] = objects;
            }

            foreach (var change in changeset.Changes)
            {
                objects.Add(change.New.Id);
            }

            _listener.NotifySyncStateChanged(ids);
        }

        public void OnChangesetCompleted(Guid identity)
        {
            HashSet<Guid> objects;
            if (_changesets.TryGetValue(identity, out objects))
            {
                _changesets.Remove(identity);
                _identitiesWithErrors.Remove(identity);

                var ids = new List<Guid>();
                foreach (var id in objects)
                {
                    HashSet<Guid> identities;
                    if (_objectChangesets.TryGetValue(id, out identities))
                    {
                        identities.Remove(identity);
                        // An object is reported only when its last pending changeset finishes.
                        // Example: object A is in changesets C1 and C2; completing C1 reports
                        // nothing, and completing C2 reports A.
                        if (!identities.Any())
                        {
                            _objectChangesets.Remove(id);
                            ids.Add(id);
                        }
                    }
                }

                // This runs even when ids is empty, while an unknown identity returns without any
                // notification.
                _listener.NotifySyncStateChanged(ids);
            }
        }

        public void OnChangesetError(Guid identity, Exception exception)
        {
            // The identity is recorded even when no such changeset is registered, and in that case
            // no objects are reported.
            _identitiesWithErrors.Add(identity);

            HashSet<Guid> objects;
            if (_changesets.TryGetValue(identity, out objects))
            {
                // Every object of the failed changeset is reported, including objects also held by
                // other changesets, because Error takes precedence over Synchronizing in
                // GetSyncState.
                _listener.NotifySyncStateChanged(objects.ToList());
            }
        }

        public SynchronizationState GetSyncState(Guid id)
        {
            HashSet<Guid> identities;
            if (!_objectChangesets.TryGetValue(id, out identities))
            {
                return SynchronizationState.InSync;
            }

            // Any failed changeset on the object makes it Error; otherwise the pending changesets
            // mean Synchronizing.
            foreach (var identity in identities)
            {
                if (_identitiesWithErrors.Contains(identity))
                {
                    return SynchronizationState.Error;
                }
            }

            return SynchronizationState.Synchronizing;
        }
    }

    public class SyncStateProviderThreadSafe : ISyncStateProvider
    {
        private readonly SyncStateProvider _syncStateProvider;
        private readonly object _locking = new object();

        public SyncStateProviderThreadSafe(SyncStateProvider syncStateProvider)
        {
            _syncStateProvider = syncStateProvider;
        }

        public void RegisterChangeset(INChangesetData changeset)
        {
            // One lock object serialises all four calls, so the maps and the error set never
            // change while another call reads them. Listener notifications also run inside the
            // lock.
            lock (_locking)
            {
                _syncStateProvider.RegisterChangeset(changeset);
            }
        }

        public void OnChangesetCompleted(Guid identity)
        {
            lock (_locking)
            {
                _syncStateProvider.OnChangesetCompleted(identity);
            }
        }

        public void OnChangesetError(Guid identity, Exception exception)
        {
            lock (_locking)
            {
                _syncStateProvider.OnChangesetError(identity, exception);
            }
        }

        public SynchronizationState GetSyncState(Guid id)
        {
            lock (_locking)
            {
                return _syncStateProvider.GetSyncState(id);
            }
        }
    }
}
