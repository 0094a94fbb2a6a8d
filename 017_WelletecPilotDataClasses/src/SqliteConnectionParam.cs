/*
 * Protobuf holder for the file path of a SQLite database, set through the constructor or the
 * property.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class SqliteConnectionParam
    {
        [ProtoMember(1)]
        public string DatabaseFilePath { get; set; }

        public SqliteConnectionParam()
        {

        }

        public SqliteConnectionParam(string databaseFilePath)
        {
            DatabaseFilePath = databaseFilePath;
        }
    }
}
