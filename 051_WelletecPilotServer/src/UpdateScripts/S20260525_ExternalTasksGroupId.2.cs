/*
 * Adds a nullable group_id column to external_tasks, plus an index on it.
 */
using Welletec.Pilot.Core;
using System;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20260525_ExternalTasksGroupId : DatabaseUpdateScript
    {

        private const string ADD_COLUMN =
                "ALTER TABLE external_tasks ADD COLUMN [group_id] UNIQUEIDENTIFIER;" +
                "CREATE INDEX  IF NOT EXISTS [indx_external_tasks_group_id] ON [external_tasks] ([group_id]); ";


        public override int PragmaToVersion => 20260525;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // Both statements run as one batch, so when the column already exists the index
            // statement is skipped as well.
            if(S20260415_HistoryPostions.ColumnExists("external_tasks", "group_id", connection))
                return;

            using var command = new SQLiteCommand(ADD_COLUMN, connection);
            await command.ExecuteNonQueryAsync();
        }
    }
}
