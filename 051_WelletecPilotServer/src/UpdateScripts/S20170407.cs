/*
 * Server-side step for schema version 20170407 that hands the object rewrite to the core
 * S20170407.UpdateChildrenAsync, supplying database access on the given connection.
 */
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    using DataClasses;
    using System.Data.SQLite;
    using System.Threading.Tasks;

    internal class S20170407 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20170407; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var objectSelector = new ObjectSelectorOld(connection.AsConnectionPool()))
            using (var objectSelectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                // The core routine receives a by-guid loader, a saver and the batch selector; all
                // three use this connection and are disposed once the awaited call finishes.
                await Welletec.Pilot.Core.UpdateScripts.S20170407.UpdateChildrenAsync(
                    guid => objectSelector.SelectAsync(guid),
                    (DObject obj) => objectUpdater.UpdateAsync(obj),
                    objectSelectorLimit);
            }
        }
    }
}
