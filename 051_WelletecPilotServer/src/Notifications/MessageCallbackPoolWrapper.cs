/*
 * Wraps an inner IMessageCallbackPool so that, for databases marked clustered, messages and typing
 * notices are also published through that database's Redis manager, and those published by other
 * nodes reach local callbacks. Most calls pass straight to the inner pool. Online checks go to a
 * PersonOnlineStateHolder, which is built over the inner pool and subscribed to its person-state
 * events at construction. NotifyChanged keeps one Redis subscription for each launched clustered
 * database. Received Redis data is handed to the inner pool only, so it is not published again.
 * Dispose releases every subscription and the state holder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.Notifications
{
    public class MessageCallbackPoolWrapper : IMessageCallbackPool, IDisposable, IRedisMessagesListener, IDatabaseListener
    {
        private readonly IMessageCallbackPool _callbackPool;
        private readonly IDatabaseManager _databaseManager;
        private readonly PersonOnlineStateHolder _personOnlineStateHolder;
        /// <summary>
        /// One Redis subscription per database name. It is added when that database is launched,
        /// and removed and disposed on any other state.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDisposable> _redisMessagesSubscriptions = new ConcurrentDictionary<string, IDisposable>();

        public MessageCallbackPoolWrapper(IMessageCallbackPool callbackPool, IDatabaseManager databaseManager)
        {
            _callbackPool = callbackPool;
            _databaseManager = databaseManager;
            // The holder is subscribed to the inner pool's person-state events, so it sees every
            // online and offline change made through that pool.
            _personOnlineStateHolder = new PersonOnlineStateHolder(callbackPool, _databaseManager);
            _callbackPool.SubscribePersonState(_personOnlineStateHolder);
        }

        public void RegisterCallback(string databaseName, int personId, IMessageCallback callback)
        {
            _callbackPool.RegisterCallback(databaseName, personId, callback);
        }

        public void UnregisterCallback(string databaseName, int personId, IMessageCallback callback)
        {
            _callbackPool.UnregisterCallback(databaseName, personId, callback);
        }

        public async Task<List<int>> SendMessageAsync(DMessage message, string databaseName, Dictionary<int, bool> membersList)
        {
            // An empty member list returns at once, with nothing published or delivered.
            if (membersList.Count == 0) return new List<int>();
            var database = _databaseManager.GetDatabase(databaseName);
            // Publishing happens before local delivery. The returned ids come only from the local
            // inner pool, so people connected to other nodes are not in the list.
            if (database.IsClustered) database.RedisManager.NotifyMessageSent(new RedisMessageSentData
            {
                Message = message,
                DatabaseName = databaseName,
                Members = membersList
            });
            return await _callbackPool.SendMessageAsync(message, databaseName, membersList);
        }

        /// <summary>
        /// Handles a message published by another node. Validation and the search-index update run
        /// only when the message database's last written id differs from this message's id. In that
        /// case a missing ServerDate throws, and local delivery is skipped. Delivery goes to the
        /// inner pool, so the message is not published again.
        /// </summary>
        public async Task OnMessageSentAsync(RedisMessageSentData data)
        {
            var messages = _databaseManager.GetMessageDatabase(data.DatabaseName);

            if (messages.LastWroteMessageId != data.Message.Id)
            {
                await messages.ValidateAsync(data.Message);
                if (!data.Message.ServerDate.HasValue) throw new InvalidOperationException("No ServerDate provided");
                if (data.Message.Sequence.HasValue)
                {
                    await messages.ServerSearchIndexUpdater.UpdateMessagesUpToSequenceAsync(data.Message.Sequence.Value);
                }
            }

            await _callbackPool.SendMessageAsync(data.Message, data.DatabaseName, data.Members);
        }

        public void TypingMessage(string databaseName, Guid chatId, int personId, IEnumerable<int> personIdList)
        {
            var database = _databaseManager.GetDatabase(databaseName);
            // The recipient ids are copied into a list for the published payload before local
            // delivery.
            if (database.IsClustered) database.RedisManager.NotifyMessageTyping(new RedisMessageTypingData
            {
                ChatId = chatId,
                PersonId = personId,
                DatabaseName = databaseName,
                RecipientIdsList = personIdList.ToList()
            });
            _callbackPool.TypingMessage(databaseName, chatId, personId, personIdList);
        }

        public bool CheckIsOnline(string databaseName, int person)
        {
            // Answered by the state holder, not by the inner pool's callback sets.
            return _personOnlineStateHolder.CheckIsOnline(databaseName, person);
        }

        public void SubscribePersonState(IPersonConnectionStateListener personConnectionStateListener)
        {
            _callbackPool.SubscribePersonState(personConnectionStateListener);
        }

        public void UnSubscribePersonState(IPersonConnectionStateListener personConnectionStateListener)
        {
            _callbackPool.UnSubscribePersonState(personConnectionStateListener);
        }

        public void NotifyOffline(string databaseName, int personId)
        {
            _callbackPool.NotifyOffline(databaseName, personId);
        }

        public void NotifyOnline(string databaseName, int personId)
        {
            _callbackPool.NotifyOnline(databaseName, personId);
        }
        
        public void NotifyChanged(string databaseName)
        {
            // Empty names and databases that are not clustered are ignored.
            if (string.IsNullOrEmpty(databaseName)) return;
            var isCluster = _databaseManager.GetDatabaseIsClustered(databaseName);
            if (!isCluster) return;
            var state = _databaseManager.GetDatabaseState(databaseName);
            // Any state other than Launched drops and disposes that database's subscription.
            if (state.Value != DatabaseState.Launched)
            {
                if (_redisMessagesSubscriptions.TryRemove(databaseName, out var disposable)) disposable.Dispose();
            }
            else
            {
                var database = _databaseManager.GetDatabase(databaseName);
                // Subscribe runs before TryAdd. When a subscription already exists for the name,
                // the new one is disposed and the first one stays.
                var subscription = database.RedisManager.Subscribe(this);
                if (!_redisMessagesSubscriptions.TryAdd(databaseName, subscription)) subscription.Dispose();
            }
        }

        /// <summary>
        /// Indexing progress does not affect message delivery, so nothing is done.
        /// </summary>
        public void NotifyIndexingStateChanged(string databaseName, ushort percent)
        {
        }

        public void OnMessageTyping(RedisMessageTypingData data)
        {
            // Calls the inner pool directly, so typing data received from Redis is not published
            // back.
            _callbackPool.TypingMessage(data.DatabaseName, data.ChatId, data.PersonId,data.RecipientIdsList);
        }

        /// <summary>
        /// Subscriptions are disposed before the state holder.
        /// </summary>
        public void Dispose()
        {
            foreach (var disposable in _redisMessagesSubscriptions.Values) disposable.Dispose();
            _redisMessagesSubscriptions.Clear();
            _personOnlineStateHolder.Dispose();
        }
    }
}
