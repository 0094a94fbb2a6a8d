/*
 * Converts server_date_time in the journal database's user_actions table from local time to UTC
 * with SQLite's datetime(value, 'utc'). On a server at UTC+3, a time of 12:00:00 becomes 09:00:00.
 */
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20260727_UserActionsDateTimeToUtc : DatabaseUpdateScript
    {
        private const string CHANGE_DATE_TIME_TO_UTC_COMMAND = "UPDATE user_actions SET server_date_time = datetime(server_date_time, 'utc');";

        public override int PragmaToVersion => 20260727;

        public override async Task UpdateJournalAsync(SQLiteConnection journalConnection)
        {
            using (var command = new SQLiteCommand(CHANGE_DATE_TIME_TO_UTC_COMMAND, journalConnection))
            {
                command.CommandType = CommandType.Text;
                // Zero disables the timeout, since the update rewrites every row.
                command.CommandTimeout = 0;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
