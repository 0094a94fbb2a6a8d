/*
 * Adds the nullable INTEGER column due_to_person to history_items unless it already exists, so a
 * repeat run changes nothing. ColumnExists is public and static, and other scripts reuse it for
 * the same check.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20260415_HistoryPostions : DatabaseUpdateScript
    {
        private const string COMMAND = "ALTER TABLE history_items ADD COLUMN [due_to_person] INTEGER;";

        public override int PragmaToVersion => 20260415;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            if (ColumnExists("history_items", "due_to_person", connection))
                return;

            using (var command = new SQLiteCommand(COMMAND, connection))
            {
                await command.ExecuteNonQueryAsync();
            }
        }

        public static bool ColumnExists(string tableName, string columnName, SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // Double quotes in the table name are doubled so it stays one quoted identifier. A
                // null name becomes an empty one.
                cmd.CommandText = "PRAGMA table_info(\"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\")";
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string name = reader["name"].ToString();
                        if (name == columnName)
                            return true;
                    }
                    return false; 
                }
            }
        }

    }
}
