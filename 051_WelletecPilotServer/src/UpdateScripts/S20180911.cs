/*
 * Hands the 20180911 object migration to the shared core routine. The routine receives the
 * older-format object update method as a delegate, plus the paged and GUID-listing object
 * selectors. Both selectors read through the pool wrapper, and the updater writes through the raw
 * connection.
 */
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20180911 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20180911;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var selectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
            {
                await Welletec.Pilot.Core.UpdateScripts.S20180911.UpdateAsync(objectUpdater.UpdateAsync, selectorLimit, guidsSelector);
            }
        }
    }
}
