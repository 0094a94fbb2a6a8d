/*
 * Adds an index on history_items.creator_id so that history lookups by creator can use it. CREATE
 * INDEX fails if history_items is missing, so this depends on the table created for version
 * 20190514.
 */
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20210806 : UpdateDatabaseScript
    {
        private const string CREATE_INDEX =
            "CREATE INDEX IF NOT EXISTS [idx_history_creator] ON [history_items]([creator_id]);";

        public override long Version { get; } = 20210806;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var cmd = new SQLiteCommand(CREATE_INDEX, connection) { CommandType = CommandType.Text })
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
