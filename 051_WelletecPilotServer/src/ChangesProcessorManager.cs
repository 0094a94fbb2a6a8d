/*
 * Tracks which databases are launched with a Redis connection and, for each of them, keeps a
 * changeset processor, a RedisNotifications object and a RedisCallbackPool listener that forwards
 * incoming Redis messages to the local callback pool. NotifyChanged is the entry point: a launched
 * database gets these three objects created once, and any other state removes them. The
 * ICallbackPool and IBulkCallback methods route outgoing notifications by database name: a
 * database with an entry here goes through its RedisNotifications, and any other goes straight to
 * the local callback pool. Init must run before NotifyChanged, because the add path uses the
 * stored factories, rules and pool.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Rules;

namespace Welletec.Pilot.Server
{
    class ChangesProcessorManager : IDatabaseListener, ICallbackPool, IBulkCallback
    {
        /// <summary>
        /// The three dictionaries are keyed by database name, and AddProcessor and RemoveProcessor
        /// add or remove a name in all three; _processors is the one checked to decide whether a
        /// database is already set up.
        /// </summary>
        private readonly Dictionary<string, RedisChangesetProcessor> _processors = new Dictionary<string, RedisChangesetProcessor>();
        private readonly Dictionary<string, RedisNotifications> _redisNotificationsByDb = new Dictionary<string, RedisNotifications>();
        private readonly Dictionary<string, RedisCallbackPool> _poolListeners = new Dictionary<string, RedisCallbackPool>();
        private IDatabaseManager _databaseManager;
        private IDatabaseLogicFactory _logicFactory;
        private IRulesCollection _rules;
        private ICallbackPool _callbackPool;
        private INotifier _notifier;
        private IChangesetProcessorFactory _processorFactory;
        private IDatabaseProvider _databaseProvider;

        public void Init(IDatabaseManager databaseManager, IDatabaseLogicFactory logicFactory, IRulesCollection rules,
            IChangesetProcessorFactory processorFactory, ICallbackPool callbackPool, INotifier notifier, IDatabaseProvider databaseProvider)
        {
            _databaseManager = databaseManager;
            _databaseProvider = databaseProvider;
            _processorFactory = processorFactory;
            _logicFactory = logicFactory;
            _rules = rules;
            _callbackPool = callbackPool;
            _notifier = notifier;
        }

        /// <summary>
        /// A null or empty name is ignored. A launched database without a Redis connection is
        /// skipped, and nothing already registered for it is removed. Any non-launched state tears
        /// its entries down.
        /// </summary>
        public void NotifyChanged(string databaseName)
        {
            if (string.IsNullOrEmpty(databaseName))
            {
                return;
            }
            if (_databaseManager.GetDatabaseState(databaseName) == DatabaseState.Launched)
            {
                IDatabase database = _databaseManager.GetDatabase(databaseName);
                if (database.RedisConnection == null)
                {
                    return;
                }

                // AddProcessor returns early for a name it already holds, so repeated launch
                // notifications do not create duplicate listeners.
                AddProcessor(database);
            }
            else
            {
                RemoveProcessor(databaseName);
            }
        }

        private void AddProcessor(IDatabase database)
        {
            if (_processors.ContainsKey(database.Name))
            {
                return;
            }
            // The processor built below receives this same instance, which the routing methods
            // also look up by database name.
            var redisNotifications = new RedisNotifications(database.RedisConnection);
            _redisNotificationsByDb.Add(database.Name, redisNotifications);
            // The listener gets the inner _callbackPool, not this manager, so messages arriving
            // from Redis are delivered to the inner pool rather than passing through this
            // manager's routing again.
            var redisCallbackPool = new RedisCallbackPool(_callbackPool, database, _notifier);
            redisCallbackPool.StartListen();
            _processors.Add(database.Name, _processorFactory.GetChangesetProcessor(
                database,
                _logicFactory.Create(database),
                redisNotifications, _rules, _databaseProvider));
            _poolListeners.Add(database.Name, redisCallbackPool);
        }

        private void RemoveProcessor(string databaseName)
        {
            if (_processors.ContainsKey(databaseName))
            {
                _processors.Remove(databaseName);
                // Disposing the listener unsubscribes it from its Redis channels before its
                // entries are dropped.
                _poolListeners[databaseName].Dispose();
                _poolListeners.Remove(databaseName);
                _redisNotificationsByDb.Remove(databaseName);
            }
        }

        public void NotifyIndexingStateChanged(string databaseName, ushort percent)
        {
        }

        #region ICallbackPool Implementation

        /// <summary>
        /// Full changesets always go to the local pool, even for a Redis-backed database; the
        /// name-based routing below applies only to the other notification kinds.
        /// </summary>
        public void NotifyChangeset(string database, DChangeset changeset)
        {
            _callbackPool.NotifyChangeset(database, changeset);
        }

        /// <summary>
        /// Example: for a database "A" added through NotifyChanged, a person changeset goes to A's
        /// RedisNotifications; for a database never added, or one since removed, it goes to the
        /// local pool.
        /// </summary>
        public void NotifyChangeset(string database, PersonChangeset changeset)
        {
            if (_redisNotificationsByDb.ContainsKey(database))
            {
                _redisNotificationsByDb[database].NotifyChangeset(database, changeset);
            }
            else
            {
                _callbackPool.NotifyChangeset(database, changeset);
            }
        }

        public void NotifyChangeset(string database, OrganisationUnitChangeset changeset)
        {
            if (_redisNotificationsByDb.ContainsKey(database))
            {
                _redisNotificationsByDb[database].NotifyChangeset(database, changeset);
            }
            else
            {
                _callbackPool.NotifyChangeset(database, changeset);
            }
        }

        public void NotifyChangeset(string database, DMetadataChangeset changeset)
        {
            if (_redisNotificationsByDb.ContainsKey(database))
            {
                _redisNotificationsByDb[database].NotifyChangeset(database, changeset);
            }
            else
            {
                _callbackPool.NotifyChangeset(database, changeset);
            }
        }

        public void NotifyChangeset(string database, DSearchResult changeset)
        {
        }

        public void NotifyAccessChangeset(string database, Guid objectId)
        {
            if (_redisNotificationsByDb.ContainsKey(database))
            {
                _redisNotificationsByDb[database].NotifyAccessChangeset(database, objectId);
            }
            else
            {
                _callbackPool.NotifyAccessChangeset(database, objectId);
            }
        }

        public void NotifyCustomNotification(string database, string name, Predicate<string> tokenFilter, byte[] data)
        {
            if (_redisNotificationsByDb.ContainsKey(database))
            {
                _redisNotificationsByDb[database].NotifyCustomNotification(database, name, tokenFilter, data);
            }
            else
            {
                _callbackPool.NotifyCustomNotification(database, name, tokenFilter, data);
            }
        }

        #endregion

        #region IBulkCallback Implementation

        /// <summary>
        /// Unregistering follows the same rule: it goes through the database's Redis entry when one
        /// exists, otherwise through the local pool.
        /// </summary>
        public void UnregisterCallback(string database)
        {
            if (_redisNotificationsByDb.ContainsKey(database))
            {
                _redisNotificationsByDb[database].UnregisterCallback(database);
            }
            else
            {
                _callbackPool.UnregisterCallback(database);
            }
        }

        public void UnregisterCallbackLogin(string databaseName, string login)
        {
            if (_redisNotificationsByDb.ContainsKey(databaseName))
            {
                _redisNotificationsByDb[databaseName].UnregisterCallbackLogin(databaseName, login);
            }
            else
            {
                _callbackPool.UnregisterCallbackLogin(databaseName, login);
            }
        }

        #endregion

        #region ICallbackPool

        /// <summary>
        /// Registering or removing a single callback is always handled by the local pool, whether
        /// or not the database uses Redis.
        /// </summary>
        public void RegisterCallback(string database, string login, string token, IServerCallback callback)
        {
            _callbackPool.RegisterCallback(database, login, token, callback);
        }

        public void UnregisterCallback(IServerCallback callback)
        {
            _callbackPool.UnregisterCallback(callback);
        }

        #endregion
    }
}
