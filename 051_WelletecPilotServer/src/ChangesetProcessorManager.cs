/*
 * Keeps exactly one changeset stream subscriber for each launched database and creates or removes
 * it as the database manager reports changes. NotifyChanged reads the database's current state.
 * For a launched database with no entry and a Redis connection, it asks the processor factory for
 * a subscriber, built with newly created database logic. For any other state, it disposes and
 * drops an existing entry. Init supplies every collaborator and must run before the first
 * notification.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Rules;

namespace Welletec.Pilot.Server
{
    class ChangesetProcessorManager : IDatabaseListener
    {
        /// <summary>
        /// Keyed by database name. An entry exists only while its database is launched and has a
        /// Redis connection.
        /// </summary>
        private readonly Dictionary<string, ChangeProcessorSubscriber> _processors =
            new Dictionary<string, ChangeProcessorSubscriber>();
        

        private IDatabaseManager _databaseManager;
        private IDatabaseLogicFactory _logicFactory;
        private IRulesCollection _rules;
        private IRedisNotifications _redisNotifications;
        private IChangesetProcessorFactory _processorFactory;
        public void Init(IDatabaseManager databaseManager, IDatabaseLogicFactory logicFactory, IRulesCollection rules, IRedisNotifications redisNotification, IChangesetProcessorFactory processorFactory)
        {
            _databaseManager = databaseManager;
            _processorFactory = processorFactory;
            _logicFactory = logicFactory;
            _rules = rules;
            _redisNotifications = redisNotification;
        }

        public void NotifyChanged(string databaseName)
        {
            if (string.IsNullOrEmpty(databaseName))
                return;

            // Any state other than Launched removes the subscriber, so its stream subscription ends
            // before it leaves the map.
            if (_databaseManager.GetDatabaseState(databaseName) == DatabaseState.Launched)
            {
                // Repeated launch notifications are ignored, so a second stream subscription is
                // never opened for the same database.
                if (_processors.ContainsKey(databaseName))
                    return;

                var database = _databaseManager.GetDatabase(databaseName);
                // No entry is added here, so a later notification for the same launched database
                // tries again once a connection exists.
                if (database.RedisConnection == null)
                    return;

                _processors.Add(databaseName, _processorFactory.GetSubscriberManager(database,
                    _logicFactory.Create(database), _redisNotifications, _rules));
            }
            else if (_processors.ContainsKey(databaseName))
            {
                _processors[databaseName]?.Dispose();
                _processors.Remove(databaseName);
            }
        }
        /// <summary>
        /// Indexing progress has no effect on subscribers.
        /// </summary>
        public void NotifyIndexingStateChanged(string databaseName, ushort percent)
        { }
    }
}
