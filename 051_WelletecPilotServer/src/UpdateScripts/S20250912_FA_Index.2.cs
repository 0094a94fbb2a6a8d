/*
 * Adds an index on famediator.fa_id in the main database.
 */
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20250912_FA_Index : DatabaseUpdateScript
{
    /// <summary>
    /// IF NOT EXISTS turns a repeat run into a no-op instead of an error.
    /// </summary>
    private static string ADD_INDEX_COMMAND = "CREATE INDEX IF NOT EXISTS [ix_famediator_fa_id] ON [famediator] (fa_id);";
    public override int PragmaToVersion => 20250912;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using var command = new SQLiteCommand(S20250912_FA_Index.ADD_INDEX_COMMAND, connection);
        // The timeout is in seconds, leaving room for building the index over many rows.
        command.CommandTimeout = 300;
        command.CommandType = CommandType.Text;
        await command.ExecuteNonQueryAsync();
    }
}
