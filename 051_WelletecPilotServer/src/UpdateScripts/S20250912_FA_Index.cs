/*
 * Adds an index on fa_id in the famediator table of the main database. IF NOT EXISTS lets the step
 * run again on a database that already has it.
 */
using Welletec.Pilot.Server.Core.UpdateScripts;
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20250912_FA_Index : DatabaseUpdateScript
    {
        private static string ADD_INDEX_COMMAND = @"CREATE INDEX IF NOT EXISTS [ix_famediator_fa_id] ON [famediator] (fa_id);";

        public override int PragmaToVersion => 20250912;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(ADD_INDEX_COMMAND, connection))
            {
                // The 300-second timeout gives a long index build time to finish. CommandType.Text
                // is the default for these commands.
                command.CommandTimeout = 300;
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
