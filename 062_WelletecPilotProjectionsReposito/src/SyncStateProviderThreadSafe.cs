/*
 * Serializes every call to a wrapped SyncStateProvider behind one private lock, so changeset
 * registration, completion, error and retry updates and state queries never overlap through this
 * wrapper.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class SyncStateProviderThreadSafe : ISyncStateProvider
    {
        private readonly SyncStateProvider _syncStateProvider;
        /// <summary>
        /// Guards only calls made through this wrapper; code that uses the wrapped provider
        /// directly bypasses it.
        /// </summary>
        private readonly object _locking = new object();

        public SyncStateProviderThreadSafe(SyncStateProvider syncStateProvider)
        {
            _syncStateProvider = syncStateProvider;
        }

        public void RegisterChangeset(INChangesetData changeset)
        {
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

        public void OnChangesetRetry(Guid identity)
        {
            lock (_locking)
            {
                _syncStateProvider.OnChangesetRetry(identity);
            }
        }

        /// <summary>
        /// The read holds the same lock, so it cannot observe a changeset update made through the
        /// wrapper while that update is still running.
        /// </summary>
        public SynchronizationState GetSyncState(Guid id)
        {
            lock (_locking)
            {
                return _syncStateProvider.GetSyncState(id);
            }
        }
    }
}
