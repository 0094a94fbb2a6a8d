/*
 * Protobuf-net contract that reports a database's state: its name, a DatabaseState value and a
 * free-text reason. Field numbers 1 to 3 fix the wire layout.
 */
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class RedisDatabaseStateData
    {
        [ProtoMember(1)]
        public string DatabaseName { get; set; }

        [ProtoMember(2)]
        public DataClasses.DatabaseState State { get; set; }

        [ProtoMember(3)]
        public string Reason { get; set; }

        /// <summary>
        /// Lets protobuf-net create instances when reading, since the other constructor takes
        /// arguments.
        /// </summary>
        public RedisDatabaseStateData()
        {
        }

        public RedisDatabaseStateData(string databaseName, DataClasses.DatabaseState state, string reason)
        {
            DatabaseName = databaseName;
            State = state;
            Reason = reason;
        }
    }
}
