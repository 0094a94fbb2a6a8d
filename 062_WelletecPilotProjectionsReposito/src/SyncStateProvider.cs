/*
 * Tracks which changesets are still pending for each object and which of them have failed, so
 * GetSyncState can report each object's synchronization state. Two maps, object to changesets and
 * changeset to objects, are filled by RegisterChangeset and emptied by OnChangesetCompleted. The
 * error and retry callbacks set and clear error marks. After each of these steps the listener
 * receives the object ids whose state may have changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class SyncStateProvider : ISyncStateProvider
    {
        private readonly IDataProviderListener _listener;

        /// <summary>
        /// object id => changeset identities
        /// </summary>
        private readonly Dictionary<Guid, HashSet<Guid>> _objectChangesets = new Dictionary<Guid, HashSet<Guid>>();

        /// <summary>
        /// changeset identity => object ids
        /// </summary>
        private readonly Dictionary<Guid, HashSet<Guid>> _changesets = new Dictionary<Guid, HashSet<Guid>>();

        /// <summary>
        /// Changeset identities whose latest report was an error. Entries are cleared on retry or
        /// on completion of a registered changeset.
        /// </summary>
        private readonly HashSet<Guid> _identitiesWithErrors = new HashSet<Guid>();

        public SyncStateProvider(IDataProviderListener listener)
        {
            _listener = listener;
        }

        public void RegisterChangeset(INChangesetData changeset)
        {
            var objIds = new List<Guid>();

            foreach (var change in changeset.Changes)
            {
                var id = change.New.Id;

                if (!_objectChangesets.TryGetValue(id, out var objCSets))
                {
                    objCSets = new HashSet<Guid>();
                    _objectChangesets[id] = objCSets;
                    // Only objects that had no pending changeset until now are collected, because
                    // objects that were already pending do not become newly unsynchronized. An id
                    // repeated within the same changeset is collected once.
                    objIds.Add(id);
                }

                objCSets.Add(changeset.Identity);
            }

            // Registering an identity a second time adds to its existing object set rather than
            // replacing it.
            if (!_changesets.TryGetValue(changeset.Identity, out var set))
            {
                set = new HashSet<Guid>();
                _changesets[changeset.Identity] = set;
            }

            foreach (var change in changeset.Changes)
            {
                set.Add(change.New.Id);
            }

            _listener.NotifySyncStateChanged(objIds);
        }

        public void OnChangesetCompleted(Guid identity)
        {
            if (_changesets.TryGetValue(identity, out var set))
            {
                // Identities that were never registered are ignored here, including any error mark
                // they carry.
                _changesets.Remove(identity);
                _identitiesWithErrors.Remove(identity);
                var ids = new List<Guid>();

                foreach (var objId in set)
                {
                    if (_objectChangesets.TryGetValue(objId, out var objSet))
                    {
                        objSet.Remove(identity);
                        // An object leaves tracking and is reported only when its last pending
                        // changeset completes. For example, with object X in C1 and C2, completing
                        // C1 reports nothing and completing C2 reports X.
                        if (!objSet.Any())
                        {
                            _objectChangesets.Remove(objId);
                            ids.Add(objId);
                        }
                    }
                }

                _listener.NotifySyncStateChanged(ids);
            }
        }

        public void OnChangesetRetry(Guid identity)
        {
            _identitiesWithErrors.Remove(identity);
            NotifySyncStateChangedByIdentity(identity);
        }

        public void OnChangesetError(Guid identity, Exception exception)
        {
            // The mark is recorded even for an unregistered identity, but the listener is told
            // only about objects of a registered changeset.
            _identitiesWithErrors.Add(identity);
            NotifySyncStateChangedByIdentity(identity);
        }

        private void NotifySyncStateChangedByIdentity(Guid identity)
        {
            if (_changesets.TryGetValue(identity, out var set))
            {
                // The set is copied, so the listener receives a snapshot rather than the live set.
                _listener.NotifySyncStateChanged(set.ToList());
            }
        }

        /// <summary>
        /// Synchronized when nothing is pending, SynchronizationAborted if any pending changeset has failed, otherwise
        /// AwaitingForSynchronization; an error outranks other pending changesets on the same object.
        /// </summary>
        public SynchronizationState GetSyncState(Guid id)
        {
            if (!_objectChangesets.TryGetValue(id, out var csets))
            {
                return SynchronizationState.Synchronized;
            }

            foreach (var cid in csets)
            {
                if (_identitiesWithErrors.Contains(cid))
                {
                    return SynchronizationState.SynchronizationAborted;
                }
            }

            return SynchronizationState.AwaitingForSynchronization;
        }
    }
}
