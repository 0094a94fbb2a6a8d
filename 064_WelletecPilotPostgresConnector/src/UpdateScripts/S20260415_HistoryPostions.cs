/*
 * Schema version 20260415 step that adds a nullable integer due_to_person column to history_items.
 * IF NOT EXISTS lets it run again without error.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    class S20260415_HistoryPostions : DatabaseUpdateScript
    {
        const string COMMAND =
            "ALTER TABLE history_items ADD COLUMN IF NOT EXISTS due_to_person int NULL;";

        public override int PragmaToVersion => 20260415;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var command = new NpgsqlCommand(COMMAND, connection))
            {
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
