/*
 * Adds a nullable server_version varchar column to the databaseid table through a nested command
 * class that wraps the fixed ALTER statement. IF NOT EXISTS makes a second run a no-op instead of
 * an error.
 */
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

public class S20230927_AddVersion : DatabaseUpdateScript
{
    private const string COMMAND = "ALTER TABLE databaseid ADD IF NOT EXISTS server_version varchar NULL;";

    public override int PragmaToVersion => 20230907;

    public override async Task UpdateAsync(NpgsqlConnection connection)
    {
        using var command = new UpdateCommand(connection);
        await command.ExecuteAsync();
    }

    public class UpdateCommand : DisposableCommandBase
    {
        public UpdateCommand(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
        }
        public async Task ExecuteAsync()
        {
            await _command.ExecuteNonQueryAsync();
        }
    }
}
