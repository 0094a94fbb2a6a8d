/*
 * Keeps search indexes current across a cluster through Redis. Local changesets are published to
 * Redis and then applied to the local index. Changesets and messages from other nodes arrive
 * through two Redis subscriptions taken in the constructor and released in Dispose.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.Server
{
    internal class ClusterSearchesHostUpdater : ISearchesHostUpdater, IRedisChangesetProcessingListener, IRedisMessagesListener
    {
        private readonly IRedisDatabaseManager _redisDatabaseManager;
        private readonly IServerSearchIndexUpdater _updater;
        private readonly IDisposable _subscription;
        private readonly IDisposable _messagesSubscription;

        public ClusterSearchesHostUpdater(IRedisDatabaseManager redisDatabaseManager, IServerSearchIndexUpdater updater)
        {
            _redisDatabaseManager = redisDatabaseManager;
            _updater = updater;
            // The casts pick the Subscribe overload for each listener role, giving one
            // subscription per role.
            _subscription = redisDatabaseManager.Subscribe((IRedisChangesetProcessingListener)this);
            _messagesSubscription = redisDatabaseManager.Subscribe((IRedisMessagesListener)this);
        }

        public async Task UpdateAsync(DChangesetData changesetData)
        {
            // The changeset is published for other nodes first, then the local index is updated
            // directly.
            _redisDatabaseManager.NotifyChangesetProcessingCompleted(changesetData);
            await OnChangesetProcessingCompletedAsync(changesetData);
        }

        public async Task OnChangesetProcessingCompletedAsync(DChangesetData data)
        {
            // The index is brought up to the changeset's Id first, and only then is the searches
            // host, if set, given the changes. With no host, only the index update happens.
            await _updater.UpdateUpToChangesetAsync(data.Id);
            _updater.SearchesHost?.OnChange(data.Changes);
        }

        public async Task OnMessageSentAsync(RedisMessageSentData data)
        {
            // Messages without a server date do not move the message index.
            if (data.Message.ServerDate != null)
                await _updater.UpdateMessagesUpToDateAsync(data.Message.ServerDate.Value);
        }

        /// <summary>
        /// Typing events are accepted and dropped.
        /// </summary>
        public void OnMessageTyping(RedisMessageTypingData data)
        {
        }

        public void Dispose()
        {
            _subscription.Dispose();
            _messagesSubscription.Dispose();
        }
    }
}
