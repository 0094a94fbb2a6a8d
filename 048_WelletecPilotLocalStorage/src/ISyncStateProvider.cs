using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Tracks each changeset from registration to completion, error or retry, and reports the state
    /// for an id.
    /// </summary>
    public interface ISyncStateProvider
    {
        void RegisterChangeset(INChangesetData changeset);
        void OnChangesetCompleted(Guid identity);
        void OnChangesetError(Guid identity, Exception exception);
        void OnChangesetRetry(Guid identity);
        SynchronizationState GetSyncState(Guid id);
    }

    /// <summary>
    /// A retry after SynchronizationAborted returns the state to AwaitingForSynchronization.
    /// </summary>
    public enum SynchronizationState
    {
        Synchronized,
        AwaitingForSynchronization,
        SynchronizationAborted,
        MustCheckout,
        // Named by the desktop client (038).
        Local,
        Incoming,
        OrphanedReference,
        None,
        Deleted,
        // Named by the plug-in host (076).
        MergedWithServer,
        MergedWithOwnChanges,
        // Named by the desktop client's synchronization mark (038): no mark.
        Unknown,
        // Named by the desktop client's linked objects tab (038).
        Download
    }
}
