/*
 * Adds a nullable plugin_additional BLOB column to the user_actions table of the journal database
 * when the schema moves to version 20220805.
 */
#nullable enable
using Welletec.Pilot.Server.Core;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20220805 : DatabaseUpdateScript
    {
        private const string CREATE_TABLE_SCRIPT =
@"ALTER TABLE [user_actions] add plugin_additional BLOB null;";

        public override int PragmaToVersion => 20220805;

        public override async Task UpdateJournalAsync(SQLiteConnection connection)
        {
            using var createCommand = new SQLiteCommand(CREATE_TABLE_SCRIPT, connection);
            createCommand.CommandType = CommandType.Text;
            // SQLite rejects adding a column whose name already exists, so running this statement
            // a second time on the same database throws.
            await createCommand.ExecuteNonQueryAsync();
        }
    }
}
