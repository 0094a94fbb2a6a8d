/*
 * Adds the history_items table to the main database, together with an index on its object_id
 * column. Each row holds a serialized object snapshot along with its reason, creator and creation
 * time.
 */
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20190514 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20190514;

        /// <summary>
        /// IF NOT EXISTS lets the script run against a database that already has this table or
        /// index.
        /// </summary>
        private const string CREATE_TABLE_SCRIPT = @"
CREATE TABLE IF NOT EXISTS [history_items](
  [id] UNIQUEIDENTIFIER PRIMARY KEY NOT NULL UNIQUE, 
  [object_id] UNIQUEIDENTIFIER NOT NULL REFERENCES [objects]([id]), 
  [reason] TEXT, 
  [creator_id] INT NOT NULL REFERENCES [people]([id]), 
  [created] DATETIME NOT NULL, 
  [object] BLOB NOT NULL);

CREATE INDEX IF NOT EXISTS [idx_history_object] ON [history_items]([object_id]);

PRAGMA foreing_keys = ON;
";
        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // All statements in the script text are sent together in one command.
            using (var command = new SQLiteCommand(CREATE_TABLE_SCRIPT, connection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
