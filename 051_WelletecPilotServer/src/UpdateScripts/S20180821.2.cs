using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20180821 : DatabaseUpdateScript
    {
        private const string CREATE_TABLES_SCRIPT = @"CREATE TABLE [databaseid] ([id] INTEGER PRIMARY KEY, [data] GUID, session_id GUID);";
        private const string ALTER_TABLES_SCRIPT = @"alter table databaseid add column session_id GUID;";

        public override int PragmaToVersion => 20180821;

        /// <summary>
        /// Reads one row per column and compares its Name value with columnName using
        /// case-sensitive ordinal equality. A table with no rows in table_info yields false.
        /// </summary>
        private static bool CheckIfColumnExists(SQLiteConnection connection, string tableName, string columnName)
        {
            using (var command = new SQLiteCommand($"PRAGMA table_info({tableName})", connection))
            {
                command.CommandType = CommandType.Text;
                using (var reader = command.ExecuteReader())
                {
                    var nameIndex = reader.GetOrdinal("Name");

                    while (reader.Read())
                    {
                        if (reader.GetString(nameIndex).Equals(columnName))
                            return true;
                    }
                    return false;
                }
            }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            if (!CheckIfColumnExists(connection, "databaseid", "session_id"))
            {
                using (var command = new SQLiteCommand(ALTER_TABLES_SCRIPT, connection))
                {
                    command.CommandType = CommandType.Text;
                    await command.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// The CREATE TABLE has no IF NOT EXISTS, so the messages database must not already contain
        /// databaseid.
        /// </summary>
        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            using (var command = new SQLiteCommand(CREATE_TABLES_SCRIPT, messagesConnection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
