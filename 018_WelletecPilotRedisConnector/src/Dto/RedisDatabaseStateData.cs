/*
 * Protobuf-net message reporting a database's new DatabaseState, identified by database name, with
 * a free-text reason; tags 1–3 define the serialized layout and must stay stable for existing
 * readers.
 */
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class RedisDatabaseStateData
    {
        [ProtoMember(1)]
        public string DatabaseName { get; set; }

        [ProtoMember(2)]
        public DatabaseState State { get; set; }

        [ProtoMember(3)]
        public string Reason { get; set; }

        public RedisDatabaseStateData() { }

        public RedisDatabaseStateData(string databaseName, DatabaseState state, string reason)
        {
            DatabaseName = databaseName;
            State = state;
            Reason = reason;
        }
    }
}
