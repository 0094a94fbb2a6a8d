/*
 * Adds the nullable integer column due_to_person to history_items. The change is skipped when the
 * column is already there, so the script can run again without SQLite rejecting a duplicate
 * column. ColumnExists is public and static and is reused by other scripts.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20260415_HistoryPostions : DatabaseUpdateScript
    {
        private const string COMMAND =
          "ALTER TABLE history_items ADD COLUMN [due_to_person] INTEGER;";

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
            using var command = connection.CreateCommand();
            command.CommandText = $"PRAGMA table_info({tableName})";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                if (reader["name"].ToString() == columnName)
                    return true;
            }
            return false;
        }
    }
}
