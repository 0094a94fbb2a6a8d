/*
 * Schema version 20261008 step that adds an index on external_tasks.date_created. IF NOT EXISTS
 * makes a rerun a no-op.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    class S20261008_ExternalTaskIndex : DatabaseUpdateScript
    {
        const string ADD_COLUMN =
             "CREATE INDEX IF NOT EXISTS indx_external_tasks_date_created ON external_tasks (date_created);";

        public override int PragmaToVersion => 20261008;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var command = new NpgsqlCommand(ADD_COLUMN, connection))
            {
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
