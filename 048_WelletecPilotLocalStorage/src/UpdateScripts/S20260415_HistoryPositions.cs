/*
 * Migrates to version 20260415 by adding a nullable INTEGER column, due_to_person, to
 * history_items. The column is added only if it is not already there, so running the step again
 * does not hit SQLite's duplicate-column error.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20260415_HistoryPositions : UpdateDatabaseScript
    {
        public override long Version => 20260415;

        private const string COMMAND = "ALTER TABLE history_items ADD COLUMN [due_to_person] INTEGER;";

        public override void PreUpdate(SQLiteConnection connection)
        {
            // Existing rows get NULL in the new column, because ADD COLUMN here has no default
            // value.
            if (ColumnExists("history_items", "due_to_person", connection))
                return;

            using (var alter = new SQLiteCommand(COMMAND, connection))
                alter.ExecuteNonQuery();
        }

        public bool ColumnExists(string tableName, string columnName, SQLiteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"PRAGMA table_info({tableName})";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var name = reader["name"].ToString();
                        if (name == columnName)
                            return true;
                    }

                    return false;
                }
            }
        }
    }
}
