/*
 * Adds an index on famediator.fa_id unless an index with that name already exists, allowing up to
 * 300 seconds for the build.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

internal class S20250912_FA_Index : DatabaseUpdateScript
{
    private const string ADD_INDEX_COMMAND = @"CREATE INDEX IF NOT EXISTS ix_famediator_fa_id ON  famediator (fa_id);";
    public override int PragmaToVersion => 20250912;

    public override async Task UpdateAsync(NpgsqlConnection connection)
    {
        using var command = new NpgsqlCommand(ADD_INDEX_COMMAND, connection);
        command.CommandTimeout = 300;
        await command.ExecuteNonQueryAsync();
    }
    
    
}
