/*
 * Protobuf message that asks to add a named database backed by either a SQLite file or a
 * PostgreSQL connection, along with its file archive records. Each typed constructor sets one
 * connection parameter, leaves the other null, and copies the archive records into a new list.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class AddDatabaseRequest
    { 
        [ProtoMember(1)]
        public string DatabaseName { get; set; }

        [ProtoMember(2)]
        public SqliteConnectionParam SqliteConnectionParam { get; set; }

        [ProtoMember(3)]
        public PostgresConnectionParam PostgresConnectionParam { get; set; }

        [ProtoMember(4)]
        public List<FileArchiveRecord> FileArchiveRecords { get; set; }

        public AddDatabaseRequest()
        {

        }

        public AddDatabaseRequest(string databaseName, PostgresConnectionParam postgresConnectionParam, IEnumerable<FileArchiveRecord> fileArchiveRecords)
        {
            DatabaseName = databaseName;
            SqliteConnectionParam = null;
            PostgresConnectionParam = postgresConnectionParam;
            // Copying into a new list keeps later changes to the caller's sequence out of the
            // request; a null sequence makes the List constructor throw ArgumentNullException.
            FileArchiveRecords = new List<FileArchiveRecord>(fileArchiveRecords);
        }

        public AddDatabaseRequest(string databaseName, SqliteConnectionParam sqliteConnectionParam, IEnumerable<FileArchiveRecord> fileArchiveRecords)
        {
            DatabaseName = databaseName;
            SqliteConnectionParam = sqliteConnectionParam;
            PostgresConnectionParam = null;
            FileArchiveRecords = new List<FileArchiveRecord>(fileArchiveRecords);
        }
    }
}
