/*
 * Holds a database's local state and mirrors the cluster-relevant part into Redis. Only Launched
 * and NodeBlocked become the global state, and they are published only when notify is true.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.Server
{
    public class DatabaseStateValueRedis : IDatabaseStateValue
    {
        private readonly IRedisEventsManager _redisEventsManager;
        private readonly DatabaseStateMachine _stateMachine;
        private DatabaseState _localState;
        private DatabaseState _globalState;

        public DatabaseStateValueRedis(IRedisEventsManager redisEventsManager,
            DatabaseStateMachine stateMachine)
        {
            _redisEventsManager = redisEventsManager;
            _stateMachine = stateMachine;
        }

        /// <summary>
        /// Value reports the local state only; the global state is read through GetGlobalValue.
        /// </summary>
        public DatabaseState Value => _localState;
        public string Reason { get; private set; }

        public void SetValue(DatabaseState value, string dbName, bool notify, string reason)
        {
            // For example, SetValue(Loaded) changes only the local state, while SetValue(Launched)
            // sets both states and, if notify is set, publishes Launched with the reason.
            var newGlobalState = _stateMachine.GetNextGlobalState(value);
            _localState = value;
            Reason = reason;
            if (newGlobalState.HasValue)
                SetGlobal(newGlobalState.Value, dbName, notify, reason);
        }

        private void SetGlobal(DatabaseState newGlobalState, string dbName, bool notify, string reason)
        {
            _globalState = newGlobalState;
            if (notify)
                _redisEventsManager.NotifyDatabaseStateChanged(new RedisDatabaseStateData(dbName, newGlobalState, reason));
        }

        public DatabaseState GetGlobalValue()
        {
            return _globalState;
        }
    }
}
