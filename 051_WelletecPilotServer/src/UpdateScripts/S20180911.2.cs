/*
 * Passes the older object updater's UpdateAsync, the paged object selector and the GUID selector
 * to the core S20180911.UpdateAsync, which makes all the object changes. This script only opens
 * those helpers around the call and disposes them afterwards.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20180911 : DatabaseUpdateScript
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
