/*
 * Schema update step that creates the rules table, with a GUID key and a BLOB description, on the
 * first connection.
 */
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.Messages.UpdateScripts
{
    class S20181219
    {
        public const string UPDATE = "PRAGMA user_version = 20181219;";
        private const string CREATE_RULES_TABLE = @"
    CREATE TABLE [rules] (
    [id] GUID PRIMARY KEY,
    [description] BLOB
);
";

        public static void PreUpdate(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            using (SQLiteCommand command = new SQLiteCommand(CREATE_RULES_TABLE, connection))
            {
                command.CommandType = CommandType.Text;
                // With no IF NOT EXISTS, this throws if the rules table already exists, so it can
                // run only once per database.
                command.ExecuteNonQuery();
            }
        }
    }
}
