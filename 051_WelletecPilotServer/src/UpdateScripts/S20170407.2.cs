/*
 * Runs the shared child-list update from the core S20170407 script against this server's SQLite
 * storage. It supplies a single-object reader, an object writer and a batched selector over all
 * objects.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20170407 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20170407;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var objectSelector = new ObjectSelectorOld(connection.AsConnectionPool()))
            using (var objectSelectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                // The lambdas adapt the old selector and updater to the delegate shapes the core
                // routine takes.
                await Welletec.Pilot.Core.UpdateScripts.S20170407.UpdateChildrenAsync(guid => objectSelector.SelectAsync(guid),
                    async obj => await objectUpdater.UpdateAsync(obj), objectSelectorLimit);
            }
        }
    }
}
