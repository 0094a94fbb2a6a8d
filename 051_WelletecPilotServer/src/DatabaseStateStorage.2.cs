/*
 * Tracks the current state of every configured database in memory, keyed case-insensitively by
 * name, and applies changes under one lock. Local requests are checked against
 * DatabaseStateMachine first, while states received from Redis are mapped through it and applied
 * without re-notification. Each applied change is persisted when it is Stopped or Upgrading, then
 * reported to the database listener, metrics events and debug log.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Server
{
    internal class DatabaseStateStorage : IDatabaseStateStorage, IDatabaseStateProvider
    {
        private readonly IRedisEventsManager _redisEventsManager;
        private readonly IDatabasesConfiguration _databasesConfiguration;
        private readonly IDatabaseListener _databaseListener;
        private readonly IMetricsEventsInvoker _metricsEvents;
        private readonly ConcurrentDictionary<string, IDatabaseStateValue> _databaseStates =
            new ConcurrentDictionary<string, IDatabaseStateValue>(StringComparer.InvariantCultureIgnoreCase);

        private readonly DatabaseStateMachine _stateMachine = new DatabaseStateMachine();
        private readonly object _lockState = new object();
        private readonly ILog _logger = LogManager.GetLogger(typeof(DatabaseStateStorage));

        public DatabaseStateStorage(IDatabasesConfiguration databasesConfiguration, IDatabaseListener databaseListener, IMetricsEventsInvoker metricsEvents, IRedisEventsManager redisEventsManager = null)
        {
            _redisEventsManager = redisEventsManager;
            _databasesConfiguration = databasesConfiguration;
            _databaseListener = databaseListener;
            _metricsEvents = metricsEvents;
            InitDatabases();
        }

        private void InitDatabases()
        {
            var databases = _databasesConfiguration.GetDatabases();
            foreach (var databaseParameters in databases)
            {
                // Every configured database starts in Started without notification, so a later
                // MoveThroughStateMachine call moves it on to Alive.
                SetDatabaseStateInternal(databaseParameters.Name, DatabaseState.Started, false);
            }
        }

        public IReadOnlyDictionary<string, IDatabaseStateValue> DatabaseStates => _databaseStates;

        /// <summary>
        /// An unknown name yields a fresh Launched value that is not stored; Launched has no
        /// transition in the state machine, so SetDatabaseState on such a name throws.
        /// </summary>
        public IDatabaseStateValueReadOnly GetDatabaseState(string databaseName)
        {
            lock (_lockState)
            {
                if (!_databaseStates.TryGetValue(databaseName, out var databaseStateValue))
                {
                    return new DatabaseStateValue(databaseName);
                }
                return databaseStateValue;
            }
        }

        public void SetDatabaseState(string databaseName, DatabaseState databaseState, bool notify = true, string reason = null)
        {
            var dbState = GetDatabaseState(databaseName);
            // The requested state must equal the single allowed next state, unless it is a
            // blocking state, which can be entered from anywhere. For example, from Alive only
            // Stopping, Restarting, Upgrading or Error are accepted; Starting throws.
            var nextState = _stateMachine.GetNextLocalState(dbState.Value);
            if (databaseState != nextState && !DatabaseStateMachine.BlockingStates.Contains(databaseState))
            {
                throw new ArgumentOutOfRangeException("databaseState", databaseState,
                    $"Incorrect state from {dbState.Value} to {databaseState} transition for {databaseName}");
            }

            SetDatabaseStateInternal(databaseName, databaseState, notify, reason);
        }

        private void SetDatabaseStateInternal(string databaseName, DatabaseState databaseState, bool notify = true, string reason = null)
        {
            lock (_lockState)
            {
                // The state value is created and stored on first use, which throws
                // PilotServerException for a name missing from configuration.
                if (!_databaseStates.TryGetValue(databaseName, out var dbState))
                {
                    dbState = CreateDatabaseStateValue(databaseName);
                    _databaseStates[databaseName] = dbState;
                }

                // Setting the current state again is a no-op: nothing is persisted, notified or
                // logged.
                if (dbState.Value == databaseState)
                    return;

                // Values are held as interface references, so SetValue on the DatabaseStateValue
                // struct changes the boxed copy kept in the dictionary.
                dbState.SetValue(databaseState, databaseName, notify, reason);

                // Only these two states are written to the configuration, the same two the state
                // machine treats as global.
                if (databaseState == DatabaseState.Stopped ||
                    databaseState == DatabaseState.Upgrading)
                {
                    _databasesConfiguration.SetDatabaseState(databaseName, databaseState);
                }
                _databaseListener.NotifyChanged(databaseName);
                _metricsEvents.RaiseDatabaseStateChanged(databaseName, databaseState, reason);
                _logger.Debug($"{databaseName} to state {databaseState}");
            }
        }

        public void MoveThroughStateMachine(string databaseName)
        {
            lock (_lockState)
            {
                // Monitor locks are reentrant, so the nested locks in the called methods do not
                // deadlock, and the read and the write happen under one hold of the lock.
                var dbState = GetDatabaseState(databaseName);
                // Blocking states are not advanced here; leaving them takes an explicit
                // SetDatabaseState.
                if (DatabaseStateMachine.BlockingStates.Contains(dbState.Value))
                    return;

                var newState = _stateMachine.GetNextLocalState(dbState.Value);
                SetDatabaseStateInternal(databaseName, newState);
            }
        }

        private IDatabaseStateValue CreateDatabaseStateValue(string databaseName)
        {
            var dbParams = _databasesConfiguration.GetDatabaseItem(databaseName);
            if (dbParams == null)
            {
                throw new PilotServerException($"cannot find database with name {databaseName}");
            }

            var redisData = dbParams.DatabaseConnectionData.RedisConfig;
            // Without a Redis connection string the value stays local; otherwise it is
            // Redis-backed and shares this storage's state machine.
            if (redisData?.ConnectionString == null)
            {
                return new DatabaseStateValue(databaseName);
            }
            return new DatabaseStateValueRedis(_redisEventsManager, _stateMachine);
        }

        public IEnumerable<string> GetDatabaseNames()
        {
            return _databaseStates.Keys;
        }

        public Dictionary<string, DatabaseState> GetDatabaseStates()
        {
            return _databaseStates.ToDictionary(x => x.Key, x => x.Value.Value);
        }

        public bool Exists(string databaseName)
        {
            return _databaseStates.ContainsKey(databaseName);
        }

        public void Rename(string oldName, string newName, bool save = true)
        {
            // The configuration is renamed first, then the tracked state moves to the new key.
            _databasesConfiguration.RenameDatabase(oldName, newName, save);
            _databaseStates.TryRemove(oldName, out var val);
            _databaseStates[newName] = val;
        }

        public IDatabaseConnectionData GetDatabaseConnectionData(string databaseName)
        {
            return _databasesConfiguration.GetDatabaseConnectionData(databaseName);
        }

        public void OnGlobalDatabaseStateChanged(RedisDatabaseStateData data)
        {
            var dbState = GetDatabaseState(data.DatabaseName);
            // For example, a global Upgrading turns a local Starting, Stopping or Stopped into
            // Upgrading; any other pair leaves the local state unchanged, which
            // SetDatabaseStateInternal treats as a no-op. Notification is off so the change is not
            // published back to Redis.
            var newLocalState = _stateMachine.GetNextLocalState(dbState.Value, data.State);
            _logger.Debug($"OnDatabase state changed from {dbState.Value} to {newLocalState}");
            SetDatabaseStateInternal(data.DatabaseName, newLocalState, false);
        }
    }
}
