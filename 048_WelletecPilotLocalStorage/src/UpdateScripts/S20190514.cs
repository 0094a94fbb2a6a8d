/*
 * Creates the history_items table, keyed by item id, with creator_id referencing people and an
 * index on object_id for lookups by object.
 */
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20190514 : UpdateDatabaseScript
    {
        /// <summary>
        /// IF NOT EXISTS on both statements lets the script run again on a database that already
        /// has the table or index without failing.
        /// </summary>
        private const string CREATE_TABLE_SCRIPT = @"
CREATE TABLE IF NOT EXISTS [history_items](
  [id] UNIQUEIDENTIFIER PRIMARY KEY NOT NULL UNIQUE, 
  [object_id] UNIQUEIDENTIFIER NOT NULL, 
  [reason] TEXT, 
  [creator_id] INT NOT NULL REFERENCES [people]([id]), 
  [created] DATETIME NOT NULL, 
  [object] BLOB NOT NULL);

CREATE INDEX IF NOT EXISTS [idx_history_object] ON [history_items]([object_id]);

PRAGMA foreing_keys = ON;
";
        public override long Version { get { return 20190514; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var cmd = new SQLiteCommand(CREATE_TABLE_SCRIPT, connection) { CommandType = CommandType.Text })
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
