/*
 * Supplies version 20260727 with an UpdateAsync that runs no statement and returns an
 * already-completed task.
 */
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    class S20260727_UserActionsDateTimeToUtc : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20260727;

        public override Task UpdateAsync(NpgsqlConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
