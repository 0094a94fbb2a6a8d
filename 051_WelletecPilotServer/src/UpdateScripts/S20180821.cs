using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20180821 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20180821;

        private const string CREATE_TABLES_SCRIPT = "CREATE TABLE [databaseid] ([id] INTEGER PRIMARY KEY, [data] GUID, session_id GUID);";
        private const string ALTER_TABLES_SCRIPT = "alter table databaseid add column session_id GUID;";

        /// <summary>
        /// Returns true at the first column whose name equals columnName under string Equals, which
        /// is case-sensitive. Returns false after reading every row without a match.
        /// </summary>
        private static bool CheckIfColumnExists(SQLiteConnection connection, string tableName, string columnName)
        {
            using (var command = new SQLiteCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "PRAGMA table_info(" + tableName + ")";
                command.Connection = connection;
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
        /// In the messages database the table is created with session_id already part of its
        /// definition, rather than being altered.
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
