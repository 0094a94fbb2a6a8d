/*
 * Adds an index on external_tasks.date_created in the main database. IF NOT EXISTS makes a repeat
 * run a no-op, and the command may take up to 600 seconds.
 */
using Welletec.Pilot.Server.Core.UpdateScripts;
using System;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20261008_ExternalTaskIndex : DatabaseUpdateScript
    {
        private const string COMMAND = "CREATE INDEX IF NOT EXISTS [ix_external_external_tasks_date_created] ON [external_tasks] ([date_created]);";

        public override int PragmaToVersion => 20261008;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using var command = new SQLiteCommand(COMMAND, connection);
            command.CommandTimeout = 600;
            await command.ExecuteNonQueryAsync();
        }
    }
}
