/*
 * Keeps the server search index in step with changesets and messages across a cluster through
 * Redis. A local update publishes the completed changeset to Redis and then updates this server's
 * index directly. Through its two subscriptions it also receives changeset-processing and message
 * notifications as listener callbacks. Both subscriptions are made in the constructor and released
 * by Dispose.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.Server
{
    internal class ClusterSearchesHostUpdater : ISearchesHostUpdater, IDisposable, IRedisChangesetProcessingListener, IRedisMessagesListener
    {
        private readonly IRedisDatabaseManager _redisDatabaseManager;
        private readonly IServerSearchIndexUpdater _updater;
        private readonly IDisposable _subscription;
        private readonly IDisposable _messagesSubscription;

        public ClusterSearchesHostUpdater(IRedisDatabaseManager redisDatabaseManager, IServerSearchIndexUpdater updater)
        {
            _redisDatabaseManager = redisDatabaseManager;
            _updater = updater;
            // The casts choose the Subscribe overload, since this class implements both listener
            // interfaces.
            _subscription = redisDatabaseManager.Subscribe(this as IRedisChangesetProcessingListener);
            _messagesSubscription = redisDatabaseManager.Subscribe(this as IRedisMessagesListener);
        }

        public async Task UpdateAsync(DChangesetData changesetData)
        {
            // The changeset is published first, then the local index is updated by calling the
            // listener method directly.
            _redisDatabaseManager.NotifyChangesetProcessingCompleted(changesetData);
            await OnChangesetProcessingCompletedAsync(changesetData);
        }

        public async Task OnChangesetProcessingCompletedAsync(DChangesetData data)
        {
            // The index is advanced up to this changeset id before SearchesHost is told about the
            // changes; the null-conditional skips the call when there is no host.
            await _updater.UpdateUpToChangesetAsync(data.Id);
            _updater.SearchesHost?.OnChange(data.Changes);
        }

        public async Task OnMessageSentAsync(RedisMessageSentData data)
        {
            // Messages without both a server date and a sequence are ignored; for example, a
            // message with sequence 7 and a server date advances the message index up to 7.
            if (data.Message.ServerDate.HasValue && data.Message.Sequence.HasValue)
                await _updater.UpdateMessagesUpToSequenceAsync(data.Message.Sequence.Value);
        }

        public void OnMessageTyping(RedisMessageTypingData data)
        {
        }

        public void Dispose()
        {
            // Both subscriptions are released, so no further Redis callbacks reach this instance.
            _subscription.Dispose();
            _messagesSubscription.Dispose();
        }
    }
}
