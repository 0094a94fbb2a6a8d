/*
 * Protobuf holder for a PostgreSQL connection string and an index path, with a parameterless
 * constructor for deserialization and one that sets both.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class PostgresConnectionParam
    {
        [ProtoMember(1)]
        public string ConnectionString { get; set; }

        [ProtoMember(2)]
        public string IndexPath { get; set; }

        public PostgresConnectionParam() { }

        public PostgresConnectionParam(string connectionString, string indexPath)
        {
            ConnectionString = connectionString;
            IndexPath = indexPath;
        }
    }
}
