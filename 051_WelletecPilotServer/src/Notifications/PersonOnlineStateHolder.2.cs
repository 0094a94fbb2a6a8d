/*
 * Bridges local person connection changes and the Redis presence feed for each database. Local
 * changes reported by the callback pool are published through the database's Redis manager.
 * Changes coming from Redis update a per-database set of online person ids and are forwarded to
 * the pool as online or offline broadcasts. CheckIsOnline reads that set when the database has a
 * Redis manager and falls back to the pool's local state otherwise.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;

namespace Welletec.Pilot.Server.Notifications
{
    internal class PersonOnlineStateHolder: IPersonConnectionStateListener, IDisposable, IRedisPersonOnlineStateListener
    {
        private readonly IMessageCallbackPool _messageCallbackPool;
        private readonly IDatabaseManager _databaseManager;
        /// <summary>
        /// Holds the online ids per database. HashSet is not thread-safe, so each set is locked
        /// whenever it is read or changed.
        /// </summary>
        private readonly ConcurrentDictionary<string, HashSet<int>> _onlinePerson =
            new ConcurrentDictionary<string, HashSet<int>>();

        /// <summary>
        /// Has one entry per database seen by Init, including null for databases without Redis, so
        /// those databases are not retried.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDisposable> _subscriptions =
            new ConcurrentDictionary<string, IDisposable>();
        
        public PersonOnlineStateHolder(IMessageCallbackPool messageCallbackPool, IDatabaseManager databaseManager)
        {
            _messageCallbackPool = messageCallbackPool;
            _databaseManager = databaseManager;
        }

        /// <summary>
        /// Nothing is published when the database has no Redis manager.
        /// </summary>
        public void SetPersonOffline(string databaseName, int personId)
        {
            _databaseManager.GetDatabase(databaseName).RedisManager?.NotifyPersonOfflineAsync(personId, databaseName);
        }

        public void SetPersonOnline(string databaseName, int personId)
        {
            // Init runs first so this holder is subscribed and its set is seeded before its own
            // online event goes out.
            Init(databaseName);
            _databaseManager.GetDatabase(databaseName).RedisManager?.NotifyPersonOnlineAsync(personId, databaseName);
        }
        
        private void Init(string databaseName)
        {
            if (_subscriptions.ContainsKey(databaseName))
                return;
            
            var redisManager = _databaseManager.GetDatabase(databaseName).RedisManager;
            var subscription = redisManager?.Subscribe(this);
            _subscriptions[databaseName] = subscription;
            if (subscription == null)
                return;
            
            // Seeds the set with persons Redis already lists as online, merged with anything
            // events have added.
            var onlinePerson = redisManager.GetOnlinePersonList();
            var personInDb = _onlinePerson.GetOrAdd(databaseName, new HashSet<int>());
            lock (personInDb)
            {
                personInDb.UnionWith(onlinePerson);
            }
        }

        public bool CheckIsOnline(string databaseName, int personId)
        {
            if (_databaseManager.GetDatabase(databaseName).RedisManager == null)
            {
                return _messageCallbackPool.CheckIsOnline(databaseName, personId);
            }

            // A Redis-backed database that was never initialised here reports everyone as offline.
            if (!_onlinePerson.TryGetValue(databaseName, out var personList))
                return false;
            lock (personList)
            {
                return personList.Contains(personId);
            }
        }

        /// <summary>
        /// The set is updated before the pool broadcasts, so a CheckIsOnline made during that
        /// broadcast already sees the new state.
        /// </summary>
        public void OnPersonStateChanged(PersonStateChange data)
        {
            var personInDb = _onlinePerson.GetOrAdd(data.DatabaseName, new HashSet<int>());
            lock (personInDb)
            {
                if (data.IsOnline)
                    personInDb.Add(data.PersonId);
                else
                    personInDb.Remove(data.PersonId);
            }

            if (data.IsOnline)
                _messageCallbackPool.NotifyOnline(data.DatabaseName, data.PersonId);
            else
                _messageCallbackPool.NotifyOffline(data.DatabaseName, data.PersonId);
        }

        /// <summary>
        /// Skips the null entries recorded for databases without Redis.
        /// </summary>
        public void Dispose()
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.Value?.Dispose();
            }
            _subscriptions.Clear();
        }
    }
}
