/*
 * Adds a composite index to the user_actions table of the journal database. Only the journal step
 * is overridden here.
 */
using Welletec.Pilot.Server.Core.UpdateScripts;
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20250602_UserActionsFilterIndexes : DatabaseUpdateScript
    {
        /// <summary>
        /// Column order matters. SQLite can use this index for filters on id alone, on id with
        /// server_date_time, and so on, but not for filters that skip id.
        /// </summary>
        private static string ADD_INDEX_COMMAND = @"CREATE INDEX IF NOT EXISTS [ix_user_actions_id_and_server_date_and_object_type_and_person] ON [user_actions] (id, server_date_time, object_type, person_id);";

        public override int PragmaToVersion => 20250602;

        public override async Task UpdateJournalAsync(SQLiteConnection journalConnection)
        {
            using (var command = new SQLiteCommand(ADD_INDEX_COMMAND, journalConnection))
            {
                // Allows 300 seconds for the index to be built on a large table.
                command.CommandTimeout = 300;
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
