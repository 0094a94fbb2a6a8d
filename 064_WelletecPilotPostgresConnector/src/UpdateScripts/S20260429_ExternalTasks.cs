/*
 * Schema version 20260429 step that creates the external_tasks table in one multi-statement
 * command. The same command adds three indexes that lead with type, with initiator or with both,
 * and end with date_created. initiator_id must reference an existing people row, and is_canceled
 * defaults to false. The command has a 300-second timeout. CREATE TABLE has no IF NOT EXISTS, so
 * the table must not already exist.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    class S20260429_ExternalTasks : DatabaseUpdateScript
    {
        const string CREATE_TABLE =
            "CREATE TABLE external_tasks ( " +
            "id uuid CONSTRAINT external_tasks_pk PRIMARY KEY, object_id uuid, project_id uuid, source_id uuid, " +
            "\"type\" varchar not null, " +
            "initiator_id integer not null constraint fk_external_task_initiator references people(id), " +
            "date_created timestamptz not null, date_started timestamptz, date_finished timestamptz, " +
            "\"handler\" varchar, task_data bytea, progress varchar, additional varchar, " +
            "is_canceled bool DEFAULT false NOT NULL); " +
            "CREATE INDEX indx_external_tasks_type_initiator_date ON external_tasks(\"type\", initiator_id, date_created ); " +
            "CREATE INDEX indx_external_tasks_initiator ON external_tasks(initiator_id, date_created ); " +
            "CREATE INDEX indx_external_tasks_type on external_tasks (\"type\", date_created);";

        public override int PragmaToVersion => 20260429;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var command = new NpgsqlCommand(string.Format(CREATE_TABLE), connection))
            {
                command.CommandTimeout = 300;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
