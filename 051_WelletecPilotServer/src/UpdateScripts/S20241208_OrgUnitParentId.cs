/*
 * Upgrades the main database to version 20241208 by passing an organisation-unit reader and
 * updater, both built on one SQLite connection, to the core routine that fills in parent ids.
 */
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20241208_OrgUnitParentId : DatabaseUpdateScript
    {
        /// <summary>
        /// Written as a literal here rather than read from a core Version constant.
        /// </summary>
        public override int PragmaToVersion => 20241208;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using var selector = new OrganizationUnitSelector(connection.AsConnectionPool());
            using var updater = new OrganizationUnitUpdaterOld(connection);
            await Welletec.Pilot.Core.UpdateScripts.S20241208_OrgUnitParentId.FillParentIdsAsync(selector, updater);
        }
    }
}
