/*
 * Fills organisation unit parent ids by giving the shared FillParentIdsAsync the organisation unit
 * selector and the old updater, which implements IOrgUnitUpdater. Writes go through that updater's
 * upsert, which replaces a unit's whole data column.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    internal class S20241208_OrgUnitParentId : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20241208;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var selector = new OrganizationUnitSelector(connection))
            using (var updater = new OrganizationUnitUpdaterOld(connection))
            {
                await Welletec.Pilot.Core.UpdateScripts.S20241208_OrgUnitParentId.FillParentIdsAsync(selector, updater);
            }
        }
    }
}
