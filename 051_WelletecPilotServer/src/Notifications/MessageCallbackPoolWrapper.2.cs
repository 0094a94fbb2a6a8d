/*
 * Wraps an inner callback pool so that, for clustered databases, message and typing events also
 * reach other server nodes through Redis. Local calls publish to Redis first and then deliver
 * through the inner pool. Events arriving from Redis through OnMessageSentAsync and
 * OnMessageTyping go to the inner pool only, so they are not published again. A
 * PersonOnlineStateHolder, subscribed to the inner pool's person-state events, mirrors local
 * connects and disconnects to Redis and answers CheckIsOnline. As a database listener, the wrapper
 * keeps one Redis message subscription per attached clustered database and drops it when the
 * database leaves the Attached state.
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
    public class MessageCallbackPoolWrapper : IMessageCallbackPool, IDatabaseListener, IDisposable, IRedisMessagesListener
    {
        private readonly IMessageCallbackPool _callbackPool;
        private readonly IDatabaseManager _databaseManager;
        private readonly ConcurrentDictionary<string, IDisposable> _redisMessagesSubscriptions = new ConcurrentDictionary<string, IDisposable>();
        private readonly PersonOnlineStateHolder _personOnlineStateHolder;

        /// <summary>
        /// The holder is registered as a listener of the inner pool, so registrations and
        /// last-callback removals there reach Redis. Dispose later disposes the holder.
        /// </summary>
        public MessageCallbackPoolWrapper(IMessageCallbackPool callbackPool, IDatabaseManager databaseManager)
        {
            _callbackPool = callbackPool;
            _databaseManager = databaseManager;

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

        /// <summary>
        /// An empty member list returns at once, before the database lookup and before anything is
        /// published. On a clustered database the message is published first and then delivered to
        /// locally connected members, so the result covers only local recipients.
        /// </summary>
        public async Task<List<int>> SendMessageAsync(DMessage message, string databaseName, Dictionary<int, bool> membersList)
        {
            if (membersList.Count == 0)
            {
                return new List<int>();
            }
            
            var db = _databaseManager.GetDatabase(databaseName);
            if (db.IsClustered)
            {
                db.RedisManager.NotifyMessageSent(new RedisMessageSentData
                {
                    Message = message,
                    DatabaseName = databaseName,
                    Members = membersList
                });
            }

            return await _callbackPool.SendMessageAsync(message, databaseName, membersList);
        }

        /// <summary>
        /// Handles a message sent from another node. If this node's message database did not itself
        /// just write that message id, the message is validated and the search index is brought up
        /// to the message's ServerDate. A missing ServerDate throws before any local delivery. The
        /// inner pool's list of recipients is discarded.
        /// </summary>
        public async Task OnMessageSentAsync(RedisMessageSentData data)
        {
            var messages = _databaseManager.GetMessageDatabase(data.DatabaseName);

            if (messages.LastWroteMessageId != data.Message.Id)
            {
                await messages.ValidateAsync(data.Message);

                if (data.Message.ServerDate == null)
                    throw new InvalidOperationException("No ServerDate provided");

                await messages.ServerSearchIndexUpdater.UpdateMessagesUpToDateAsync(data.Message.ServerDate.Value);
            }

            await _callbackPool.SendMessageAsync(data.Message, data.DatabaseName, data.Members);
        }

        public void TypingMessage(string databaseName, Guid chatId, int personId, IEnumerable<int> personIdList)
        {
            var db = _databaseManager.GetDatabase(databaseName);
            if (db.IsClustered)
            {
                // The recipients are copied into a list for the Redis payload, and personIdList is
                // enumerated again by the inner pool below.
                db.RedisManager.NotifyMessageTyping(new RedisMessageTypingData
                {
                    ChatId = chatId,
                    PersonId = personId,
                    DatabaseName = databaseName,
                    RecipientIdsList = personIdList.ToList()
                });
            }
            _callbackPool.TypingMessage(databaseName, chatId, personId, personIdList);
        }

        /// <summary>
        /// Answers from the holder rather than the inner pool, so on a database with a Redis
        /// manager the Redis-fed view is used.
        /// </summary>
        public bool CheckIsOnline(string databaseName, int person)
        {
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

        /// <summary>
        /// Ignores empty names and non-clustered databases. A database that is not Attached loses
        /// its subscription, which is also disposed. An attached database gets a new subscription;
        /// if one is already stored, the new one is disposed and the stored one is kept.
        /// </summary>
        public void NotifyChanged(string databaseName)
        {
            if (string.IsNullOrEmpty(databaseName))
                return;

            if (!_databaseManager.GetDatabaseIsClustered(databaseName))
                return;

            IDisposable disposable;

            if (_databaseManager.GetDatabaseState(databaseName).Value != DatabaseState.Attached)
            {
                if (_redisMessagesSubscriptions.TryRemove(databaseName, out disposable))
                    disposable.Dispose();
                
                return;
            }

            var subscription = _databaseManager.GetDatabase(databaseName).RedisManager.Subscribe(this);
            if (!_redisMessagesSubscriptions.TryAdd(databaseName, subscription))
                subscription.Dispose();
        }

        public void NotifyIndexingStateChanged(string databaseName, ushort percent)
        {
            // this method does nothing because whole point of IDatabaseListener for MessageCallbackPoolWrapper
            // is to notify redisConnecters about databases attach\detach
        }

        public void OnMessageTyping(RedisMessageTypingData data)
        {
            _callbackPool.TypingMessage(data.DatabaseName, data.ChatId, data.PersonId, data.RecipientIdsList);
        }

        /// <summary>
        /// Disposes every Redis message subscription, clears the map and then disposes the holder
        /// with its own subscriptions.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in _redisMessagesSubscriptions.Values)
            {
                item.Dispose();
            }
            _redisMessagesSubscriptions.Clear();

            _personOnlineStateHolder.Dispose();
        }
    }
}
