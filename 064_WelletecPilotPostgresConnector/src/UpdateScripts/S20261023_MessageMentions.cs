/*
 * Schema version 20261023 step that adds is_mention to message_person as a non-null boolean. The
 * false default fills existing rows, and IF NOT EXISTS allows a rerun.
 */
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    class S20261023_MessageMentions : DatabaseUpdateScript
    {
        const string ADD_COLUMN =
            @"ALTER TABLE message_person ADD COLUMN IF NOT EXISTS is_mention BOOL NOT NULL DEFAULT false;";

        public override int PragmaToVersion => 20261023;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var command = new NpgsqlCommand(ADD_COLUMN, connection))
            {
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
