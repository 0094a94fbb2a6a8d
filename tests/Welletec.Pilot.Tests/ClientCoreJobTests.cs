using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The synchronization state the client core shows for an object while its changes upload
    /// (062 SyncStateProvider, fed by the upload queue's events).
    /// </summary>
    public sealed class ClientCoreSyncStateTests
    {
        private static DChangesetData ChangesetOf(params DObject[] objects)
        {
            var changeset = new DChangesetData { Identity = Guid.NewGuid() };
            foreach (var obj in objects)
                changeset.Changes.Add(new DChange(null, obj));
            return changeset;
        }

        [Fact]
        public void An_object_stays_pending_until_its_last_changeset_is_uploaded_and_a_failed_one_shows_until_retried()
        {
            var provider = new SyncStateProvider(new DataProviderListenerAggregator());
            var obj = new DObject { Id = Guid.NewGuid() };
            var other = new DObject { Id = Guid.NewGuid() };
            var first = ChangesetOf(obj, other);
            var second = ChangesetOf(obj);
            provider.RegisterChangeset(first);
            provider.RegisterChangeset(second);

            provider.OnChangesetError(second.Identity, new InvalidOperationException());
            Assert.Equal(SynchronizationState.SynchronizationAborted, provider.GetSyncState(obj.Id));
            Assert.Equal(SynchronizationState.AwaitingForSynchronization, provider.GetSyncState(other.Id));

            provider.OnChangesetRetry(second.Identity);
            provider.OnChangesetCompleted(first.Identity);
            Assert.Equal(SynchronizationState.AwaitingForSynchronization, provider.GetSyncState(obj.Id));
            Assert.Equal(SynchronizationState.Synchronized, provider.GetSyncState(other.Id));

            provider.OnChangesetCompleted(second.Identity);
            Assert.Equal(SynchronizationState.Synchronized, provider.GetSyncState(obj.Id));
        }
    }
}
