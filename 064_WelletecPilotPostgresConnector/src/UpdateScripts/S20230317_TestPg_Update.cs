/*
 * Hands the shared update routine the old object selector and updater as read and write callbacks,
 * with the global root id as its starting point. All reads and writes therefore use this
 * connection, and both helpers are disposed once the routine completes.
 */
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Threading.Tasks;
using Update = Welletec.Pilot.Server.Core.UpdateScripts.S20230317_TestPg_Update;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

public class S20230317_TestPg_Update : DatabaseUpdateScript
{
    public override int PragmaToVersion => 20230317;

    public override async Task UpdateAsync(NpgsqlConnection connection)
    {
        using var selector = new ObjectSelectorOld(connection);
        using var updater = new ObjectUpdaterOld(connection);
        await Update.UpdateAsync(selector.SelectAsync, updater.UpdateAsync, DObject.GlobalRootId);
    }
}
