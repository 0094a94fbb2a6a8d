/*
 * Schema version 20260525 step that adds a nullable uuid group_id column to external_tasks and an
 * index on it. The column is added before the index that needs it, and both statements use IF NOT
 * EXISTS.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    class S20260525_ExternalTasksGroupId : DatabaseUpdateScript
    {
        const string ADD_COLUMN =
            "ALTER TABLE external_tasks ADD COLUMN IF NOT EXISTS group_id uuid;" +
            "CREATE INDEX IF NOT EXISTS indx_external_tasks_group_id ON  external_tasks (group_id);";

        public override int PragmaToVersion => 20260525;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var command = new NpgsqlCommand(ADD_COLUMN, connection))
            {
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
