/*
 * Creates the external_tasks table and three indexes in one multi-statement command. Every
 * statement uses IF NOT EXISTS, so a database that already has them is left unchanged. Only
 * initiator_id carries a foreign key, to people.
 */
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20260429_ExternalTasks : DatabaseUpdateScript
    {
        /// <summary>
        /// Each of the three indexes ends in date_created. They serve lookups by type with
        /// initiator, by initiator alone and by type alone, sorted by creation date.
        /// </summary>
        private const string CREATE_TABLE = @"CREATE TABLE IF NOT EXISTS [external_tasks](
    [id] UNIQUEIDENTIFIER PRIMARY KEY NOT NULL,
    [object_id] UNIQUEIDENTIFIER,
    [project_id] UNIQUEIDENTIFIER,
    [source_id] UNIQUEIDENTIFIER,
    [type] TEXT NOT NULL,
    [initiator_id] INT NOT NULL REFERENCES [people]([id]),
    [date_created] DATETIME NOT NULL,
    [date_started] DATETIME,
    [date_finished] DATETIME,
    [handler] TEXT,
    [task_data] BLOB,
    [progress] TEXT,
    [additional] TEXT,
    [is_canceled] BOOLEAN NOT NULL DEFAULT 0);

CREATE INDEX  IF NOT EXISTS [indx_external_tasks_type_initiator_date] ON [external_tasks] ([type], [initiator_id], [date_created]);
CREATE INDEX  IF NOT EXISTS [indx_external_tasks_initiator] ON [external_tasks] ([initiator_id], [date_created]);
CREATE INDEX  IF NOT EXISTS [indx_external_tasks_type] ON [external_tasks] ([type], [date_created]);";

        public override int PragmaToVersion => 20260429;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(CREATE_TABLE, connection))
            {
                command.CommandTimeout = 300;
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
