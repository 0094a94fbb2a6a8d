/*
 * Keeps one state value per database name and changes it only by the rules of
 * DatabaseStateMachine. Every configured database is entered at construction as Unknown, without
 * notification. After that, SetDatabaseState checks a requested state, MoveThroughStateMachine
 * takes one automatic step, and OnGlobalDatabaseStateChanged merges a state announced through
 * Redis. All writes go through SetDatabaseStateInternal under _lockState, which stores the value,
 * persists Launched and NodeBlocked to the configuration, and informs the listener and metrics. A
 * database with a Redis connection string gets a Redis-backed value that can publish its state;
 * others get a plain value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core;
using log4net;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server
{
    class DatabaseStateStorage : IDatabaseStateStorage
    {
        private readonly IRedisEventsManager _redisEventsManager;
        private readonly IDatabasesConfiguration _databasesConfiguration;
        private readonly IDatabaseListener _databaseListener;
        private readonly IMetricsEventsInvoker _metricsEvents;

        /// <summary>
        /// Names compare case-insensitively; the values are objects whose state changes in place
        /// through SetValue.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDatabaseStateValue> _databaseStates = 
            new ConcurrentDictionary<string, IDatabaseStateValue>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// One machine is shared with every Redis-backed value this storage creates.
        /// </summary>
        private readonly DatabaseStateMachine _stateMachine = new DatabaseStateMachine();
        private readonly object _lockState = new object();
        private readonly ILog _logger = LogManager.GetLogger(typeof(DatabaseStateStorage));

        public DatabaseStateStorage(
            IDatabasesConfiguration databasesConfiguration, 
            IDatabaseListener databaseListener,
            IMetricsEventsInvoker metricsEvents,
            IRedisEventsManager redisEventsManager = null)
        {
            // Redis is optional and stays null unless supplied; only a Redis-backed state value
            // uses it.
            _redisEventsManager = redisEventsManager;
            _databasesConfiguration = databasesConfiguration;
            _databaseListener = databaseListener;
            _metricsEvents = metricsEvents;
            InitDatabases();
        }

        private void InitDatabases()
        {
            foreach (var database in _databasesConfiguration.GetDatabases())
            {
                // The entry is created here; notify is false, so no state is published even when
                // the value is Redis-backed.
                SetDatabaseStateInternal(database.Name, DatabaseState.Unknown, false);
            }
        }

        /// <summary>
        /// Exposes the live concurrent dictionary, so readers see later changes, additions and
        /// removals.
        /// </summary>
        public IReadOnlyDictionary<string, IDatabaseStateValue> DatabaseStates => _databaseStates;

        public IDatabaseStateValueReadOnly GetDatabaseState(string databaseName)
        {
            lock (_lockState)
            {
                if (!_databaseStates.TryGetValue(databaseName, out var value))
                    return new DatabaseStateValue(databaseName);

                return value;
            }
        }

        /// <summary>
        /// Accepts only the next state of the local cycle, a blocking state or Indexing (a rebuild may
        /// start in any state). From Stopped, for example, that means Initializing, RunningCommand,
        /// NodeBlocked, Updating, OfflineMaintenance, Broken or Indexing.
        /// </summary>
        public void SetDatabaseState(string databaseName, DatabaseState databaseState, bool notify = true, string reason = null)
        {
            var currentState = GetDatabaseState(databaseName);
            var next = _stateMachine.GetNextLocalState(currentState.Value);
            // For example, from Loaded a request for Launched passes as the next step and Broken
            // passes as a blocking state, but Stopped throws.
            if (databaseState != next && !DatabaseStateMachine.BlockingStates.Contains(databaseState) && databaseState != DatabaseState.Indexing)
                throw new System.ArgumentOutOfRangeException(nameof(databaseState), databaseState, $"Incorrect state from {currentState.Value} to {databaseState} transition for {databaseName}");

            // A configured name with no entry yet is created here; a name missing from the
            // configuration makes CreateDatabaseStateValue throw.
            SetDatabaseStateInternal(databaseName, databaseState, notify, reason);
        }

        private void SetDatabaseStateInternal(string databaseName, DatabaseState databaseState, bool notify = true, string reason = null)
        {
            lock (_lockState)
            {
                if (!_databaseStates.TryGetValue(databaseName, out var value))
                {
                    value = CreateDatabaseStateValue(databaseName);
                    _databaseStates[databaseName] = value;
                }

                // Setting the current state again does nothing: no state is persisted, notified or
                // logged.
                if (value.Value == databaseState)
                    return;

                value.SetValue(databaseState, databaseName, notify, reason);
                // Only Launched and NodeBlocked are written to the configuration, the same two
                // states that DatabaseStateMachine treats as global.
                if (databaseState == DatabaseState.Launched || databaseState == DatabaseState.NodeBlocked)
                    _databasesConfiguration.SetDatabaseState(databaseName, databaseState);

                // The listener and metrics run inside the lock, after the value has changed.
                _databaseListener.NotifyChanged(databaseName);
                _metricsEvents.RaiseDatabaseStateChanged(databaseName, databaseState, reason);

                _logger.Debug($"{databaseName} to state {databaseState}");
            }
        }

        /// <summary>
        /// Advances one step unless a blocking state holds. A blocked database stays put until
        /// SetDatabaseState moves it to Stopped. GetDatabaseState takes _lockState again, which
        /// works because Monitor locks are re-entrant.
        /// </summary>
        public void MoveThroughStateMachine(string databaseName)
        {
            lock (_lockState)
            {
                var currentState = GetDatabaseState(databaseName);
                // For example, a database in Updating stays in Updating here, while one in Loaded
                // moves to Launched.
                if (DatabaseStateMachine.BlockingStates.Contains(currentState.Value))
                    return;

                var next = _stateMachine.GetNextLocalState(currentState.Value);
                SetDatabaseStateInternal(databaseName, next);
            }
        }

        private IDatabaseStateValue CreateDatabaseStateValue(string databaseName)
        {
            var database = _databasesConfiguration.GetDatabaseItem(databaseName);
            if (database == null)
                throw new PilotServerException($"cannot find database with name {databaseName}");

            // Without a Redis connection string, the state lives only in this process.
            if (database.DatabaseConnectionData.RedisConfig?.ConnectionString == null)
                return new DatabaseStateValue(databaseName);
            return new DatabaseStateValueRedis(_redisEventsManager, _stateMachine);
        }

        public IEnumerable<string> GetDatabaseNames()
        {
            return _databaseStates.Keys;
        }

        public Dictionary<string, DatabaseState> GetDatabaseStates()
        {
            // Returns a copy taken at call time that maps each name to its local state.
            return _databaseStates.ToDictionary(x => x.Key, x => x.Value.Value);
        }

        public bool Exists(string databaseName)
        {
            return _databaseStates.ContainsKey(databaseName);
        }

        public void Rename(string oldName, string newName, bool save = true)
        {
            // The configuration is renamed first; the state object then moves to the new key
            // unchanged.
            _databasesConfiguration.RenameDatabase(oldName, newName, save);
            _databaseStates.TryRemove(oldName, out var database);
            _databaseStates[newName] = database;
        }

        public void Remove(string databaseName)
        {
            // Only the state entry is dropped; the configuration is not touched here.
            _databaseStates.TryRemove(databaseName, out _);
        }

        public IDatabaseConnectionData GetDatabaseConnectionData(string databaseName)
        {
            return _databasesConfiguration.GetDatabaseConnectionData(databaseName);
        }

        public void OnGlobalDatabaseStateChanged(RedisDatabaseStateData data)
        {
            var currentState = GetDatabaseState(data.DatabaseName);
            // For example, a local Launched with a global NodeBlocked becomes NodeBlocked, while a
            // local Stopped with a global NodeBlocked stays Stopped and returns early.
            var nextState = _stateMachine.GetNextLocalState(currentState.Value, data.State);
            if (nextState == currentState.Value)
                return;

            _logger.Debug($"OnDatabase state changed from {currentState.Value} to {nextState}");
            // notify is false, so a state received from Redis is stored without being published
            // back.
            SetDatabaseStateInternal(data.DatabaseName, nextState, false);
        }
    }
}
