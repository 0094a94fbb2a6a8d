/*
 * Adds a four-column index to user_actions, overriding the journal hook rather than the main one
 * so it runs on the journal connection.
 */
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20250602_UserActionsFilterIndexes : DatabaseUpdateScript
{
    private static string ADD_INDEX_COMMAND = "CREATE INDEX IF NOT EXISTS [ix_user_actions_id_and_server_date_and_object_type_and_person] ON [user_actions] (id, server_date_time, object_type, person_id);";
    
    public override int PragmaToVersion => 20250602;

    public override async Task UpdateJournalAsync(SQLiteConnection journalConnection)
    {
        using var command = new SQLiteCommand(S20250602_UserActionsFilterIndexes.ADD_INDEX_COMMAND, journalConnection);
        // The timeout is in seconds; 300 gives a long index build on a large table time to finish.
        command.CommandTimeout = 300;
        command.CommandType = CommandType.Text;
        await command.ExecuteNonQueryAsync();
    }
}
