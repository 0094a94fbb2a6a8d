/*
 * Adds a composite B-tree index on user_actions over id descending, server date-time, object type
 * and person id. Creation is skipped when an index with that name already exists.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

internal class S20250602_UserActionsFilterIndexes : DatabaseUpdateScript
{
    private const string ADD_INDEX_COMMAND = @"CREATE INDEX IF NOT EXISTS ix_user_actions_id_and_server_date_and_object_type_and_person ON user_actions USING btree (id DESC, server_date_time, object_type, person_id)";
    public override int PragmaToVersion => 20250602;

    public override async Task UpdateAsync(NpgsqlConnection connection)
    {
        using var command = new NpgsqlCommand(ADD_INDEX_COMMAND, connection);
        // The timeout is raised to 300 seconds because building an index on a large table can
        // outlast Npgsql's default of 30 seconds.
        command.CommandTimeout = 300;
        await command.ExecuteNonQueryAsync();
    }
    
    
}
