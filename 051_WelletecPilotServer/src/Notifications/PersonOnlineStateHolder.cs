/*
 * Tracks which people are online in each database, using Redis when a database has it and the
 * message callback pool otherwise. SetPersonOnline first subscribes this holder to that database's
 * Redis state once and seeds a local set from the Redis online list. Later changes arrive through
 * OnPersonStateChanged, which updates the set and forwards the event to the callback pool.
 * CheckIsOnline reads the local set, which is guarded by a lock on each database's HashSet.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;

namespace Welletec.Pilot.Server.Notifications
{
    class PersonOnlineStateHolder : IPersonConnectionStateListener, IRedisPersonOnlineStateListener, IDisposable
    {
        /// <summary>
        /// Keyed by database name. Each HashSet is locked whenever it is read or changed.
        /// </summary>
        private readonly ConcurrentDictionary<string, HashSet<int>> _onlinePerson = new ConcurrentDictionary<string, HashSet<int>>();
        private readonly ConcurrentDictionary<string, IDisposable> _subscriptions = new ConcurrentDictionary<string, IDisposable>();
        private readonly IMessageCallbackPool _messageCallbackPool;
        private readonly IDatabaseManager _databaseManager;

        public PersonOnlineStateHolder(IMessageCallbackPool messageCallbackPool, IDatabaseManager databaseManager)
        {
            _messageCallbackPool = messageCallbackPool;
            _databaseManager = databaseManager;
        }

        public void SetPersonOffline(string databaseName, int personId)
        {
            var redis = _databaseManager.GetDatabase(databaseName).RedisManager;
            
            if (redis == null)
                return;
            
            redis.NotifyPersonOfflineAsync(personId, databaseName);
        }

        public void SetPersonOnline(string databaseName, int personId)
        {
            Init(databaseName);
            
            var redis = _databaseManager.GetDatabase(databaseName).RedisManager;
            
            if (redis == null)
                return;
            
            redis.NotifyPersonOnlineAsync(personId, databaseName);
        }

        private void Init(string databaseName)
        {
            // Runs once per database name. A null subscription is stored too, so a database
            // without Redis is not retried.
            if (_subscriptions.ContainsKey(databaseName))
                return;

            var redis = _databaseManager.GetDatabase(databaseName).RedisManager;
            
            var subscription = redis?.Subscribe(this);

            _subscriptions[databaseName] = subscription;

            if (subscription == null)
                return;

            var personList = redis.GetOnlinePersonList();
            
            // Merges rather than replaces, keeping any state changes that already arrived for this
            // database.
            var existing = _onlinePerson.GetOrAdd(databaseName, new HashSet<int>());
            lock (existing)
            {
                existing.UnionWith(personList);
            }
        }

        public bool CheckIsOnline(string databaseName, int personId)
        {
            var redis = _databaseManager.GetDatabase(databaseName).RedisManager;
            
            // Without Redis the callback pool answers. With Redis, the result is false until Init
            // or a state change has created the set for this database.
            if (redis == null)
                return _messageCallbackPool.CheckIsOnline(databaseName, personId);
            
            if (!_onlinePerson.TryGetValue(databaseName, out var onlinePerson))
                return false;

            lock (onlinePerson)
            {
                return onlinePerson.Contains(personId);
            }
        }

        public void OnPersonStateChanged(PersonStateChange data)
        {
            // Creates the set on the first event, so changes can arrive before Init has seeded it.
            var existing = _onlinePerson.GetOrAdd(data.DatabaseName, new HashSet<int>());

            lock (existing)
            {
                if (data.IsOnline)
                    existing.Add(data.PersonId);
                else
                    existing.Remove(data.PersonId);
            }

            if (data.IsOnline)
                _messageCallbackPool.NotifyOnline(data.DatabaseName, data.PersonId);
            else
                _messageCallbackPool.NotifyOffline(data.DatabaseName, data.PersonId);
        }
        
        public void Dispose()
        {
            // Disposes each stored subscription, skipping the null ones kept for databases without
            // Redis.
            foreach (var subscription in _subscriptions)
            {
                subscription.Value?.Dispose();
            }

            _subscriptions.Clear();
        }
    }
}
