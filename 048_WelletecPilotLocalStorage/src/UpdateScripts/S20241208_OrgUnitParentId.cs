/*
 * Migrates to version 20241208 by passing the organisation unit selector and updater to the shared
 * core FillParentIdsAsync routine, blocking until it completes.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20241208_OrgUnitParentId : UpdateDatabaseScript
    {
        public override long Version => 20241208;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var selector = new OrganisationUnitSelector(connection))
            using (var updater = new OrganisationUnitUpdater(connection))
            {
                Welletec.Pilot.Core.UpdateScripts.S20241208_OrgUnitParentId.FillParentIdsAsync(selector, updater).GetAwaiter().GetResult();
            }
        }
    }
}
