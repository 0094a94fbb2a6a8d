/*
 * Two holders for a database's state and reason. The Redis-backed class keeps a local state and,
 * when the state machine marks the new value as global, also records a global state and can
 * publish it through the Redis events manager; the plain struct only stores value and reason and
 * can be serialized with protobuf.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using ProtoBuf;

namespace Welletec.Pilot.Server
{
    public interface IDatabaseStateValue : Welletec.Pilot.Core.IDatabaseStateValueReadOnly
    {
        void SetValue(DatabaseState value, string dbName, bool notify, string reason);
    }

    public class DatabaseStateValueRedis : IDatabaseStateValue
    {
        private readonly IRedisEventsManager _redisEventsManager;
        private readonly DatabaseStateMachine _stateMachine;

        private DatabaseState _localState;
        private DatabaseState _globalState;

        public DatabaseState Value => _localState;
        public string Reason { get; private set; }

        public DatabaseStateValueRedis(IRedisEventsManager redisEventsManager,
            DatabaseStateMachine stateMachine)
        {
            _redisEventsManager = redisEventsManager;
            _stateMachine = stateMachine;
        }

        public void SetValue(DatabaseState value, string dbName, bool notify, string reason)
        {
            // The global state is worked out before the local one is stored: Stopped and Upgrading
            // map to themselves, and every other state gives null and skips SetGlobal.
            var globalState = _stateMachine.GetNextGlobalState(value);
            _localState = value;
            Reason = reason;

            if (globalState != null)
                SetGlobal(globalState.Value, dbName, notify, reason);
        }

        private void SetGlobal(DatabaseState newGlobalState, string dbName, bool notify, string reason)
        {
            _globalState = newGlobalState;
            // With notify false the global state is still recorded but nothing is published.
            if (notify)
            {
                _redisEventsManager.NotifyDatabaseStateChanged(new RedisDatabaseStateData(dbName, newGlobalState, reason));
            }
        }

        public DatabaseState GetGlobalValue()
        {
            return _globalState;
        }
    }

    [ProtoContract]
    public struct DatabaseStateValue : IDatabaseStateValue
    {
        public DatabaseStateValue(string databaseName)
        {
            DatabaseName = databaseName;
            // A new value starts in Launched, the same state InitDatabases gives each configured
            // database.
            Value = DatabaseState.Launched;
            Reason = null;
        }

        /// <summary>
        /// Proto member numbers fix the serialized field tags, so renumbering would stop older
        /// serialized values from reading back correctly.
        /// </summary>
        [ProtoMember(1)]
        public DatabaseState Value { get; private set; }

        [ProtoMember(2)]
        public string DatabaseName { get; set; }

        [ProtoMember(3)]
        public string Reason { get; private set; }

        public void SetValue(DatabaseState value, string dbName, bool notify, string reason)
        {
            // The name and notify arguments are not used by this holder.
            Value = value;
            Reason = reason;
        }
    }
}
