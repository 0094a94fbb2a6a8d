/*
 * Hands an organization unit selector and updater, both built over the given main connection, to a
 * shared core routine that does the actual work.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20241208_OrgUnitParentId : DatabaseUpdateScript
{
    /// <summary>
    /// The version is a literal here, not read from a core constant.
    /// </summary>
    public override int PragmaToVersion => 20241208;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using var selector = new OrganizationUnitSelector(connection.AsConnectionPool());
        using var updater = new OrganizationUnitUpdaterOld(connection);
        await Welletec.Pilot.Core.UpdateScripts.S20241208_OrgUnitParentId.FillParentIdsAsync(selector, updater);
    }
}
