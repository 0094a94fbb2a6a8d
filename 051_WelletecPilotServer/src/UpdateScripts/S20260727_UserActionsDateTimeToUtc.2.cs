/*
 * Converts each server_date_time in the journal's user_actions table from local time to UTC with
 * SQLite's datetime(value, 'utc'). This script overrides the journal step rather than the main
 * one.
 */
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20260727_UserActionsDateTimeToUtc : DatabaseUpdateScript
    {
        private const string CHANGE_DATE_TIME_TO_UTC_COMMAND =  "UPDATE user_actions SET server_date_time = datetime(server_date_time, 'utc');";


        public override int PragmaToVersion => 20260727;

        public override async Task UpdateJournalAsync(SQLiteConnection journalConnection)
        {
            // No check guards this update, so every execution converts all rows again.
            using var command = new SQLiteCommand(CHANGE_DATE_TIME_TO_UTC_COMMAND, journalConnection);

            command.CommandType = CommandType.Text;
            command.CommandTimeout = 0;

            await command.ExecuteNonQueryAsync();
        }
    }
}
