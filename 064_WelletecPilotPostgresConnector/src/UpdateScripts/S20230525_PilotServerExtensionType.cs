/*
 * Changes nothing in PostgreSQL. It only carries the shared script's Version as its target, and
 * UpdateAsync returns an already completed task.
 */
using Npgsql;
using System;
using System.Threading.Tasks;
using Update = Welletec.Pilot.Server.Core.UpdateScripts.S20230525_PilotServerExtensionType;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

public class S20230525_PilotServerExtensionType : DatabaseUpdateScript
{
    public override int PragmaToVersion => Update.Version;

    public override Task UpdateAsync(NpgsqlConnection connection)
    {
        return Task.CompletedTask;
    }
}
