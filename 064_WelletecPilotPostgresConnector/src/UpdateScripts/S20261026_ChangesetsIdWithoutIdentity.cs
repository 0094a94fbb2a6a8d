/*
 * Schema version 20261026 step that stops changesets.id from being generated as an identity, so
 * new rows must carry their own id. IF EXISTS makes it a no-op when the column has no identity.
 */
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    class S20261026_ChangesetsIdWithoutIdentity : DatabaseUpdateScript
    {
        const string DROP_IDENTITY =
            @"ALTER TABLE changesets ALTER COLUMN id DROP IDENTITY IF EXISTS;";

        public override int PragmaToVersion => 20261026;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var command = new NpgsqlCommand(DROP_IDENTITY, connection))
            {
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
