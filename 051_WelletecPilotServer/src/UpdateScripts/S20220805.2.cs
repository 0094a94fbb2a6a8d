/*
 * Adds a nullable BLOB column named plugin_additional to the user_actions table of the journal
 * database when the schema is raised to version 20220805, by running a single ALTER TABLE
 * statement through an SQLiteCommand that is disposed once it has run.
 */
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20220805 : DatabaseUpdateScript
    {
        private const string CREATE_TABLE_SCRIPT = @"ALTER TABLE [user_actions] add plugin_additional BLOB null;";

        public override int PragmaToVersion => 20220805;

        public override async Task UpdateJournalAsync(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(CREATE_TABLE_SCRIPT, connection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
