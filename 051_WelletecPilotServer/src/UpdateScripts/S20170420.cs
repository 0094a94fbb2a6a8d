/*
 * Scans all objects in batches of 10000 and passes each one that has an unsigned signature request
 * to the core S20170420 routine, then saves it.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20170420 : DatabaseUpdateScript
    {
        private const int LIMIT = 10000;
        public override int PragmaToVersion => 20170420;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();
            using (var storage = new ObjectsAllSelectorLimitOld(pool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(pool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                // An object qualifies when any file in its actual snapshot has a signature request
                // with no signs; other objects are not written.
                foreach (var dObject in storage.EnumerateToUpdate(guidsSelector, CancellationToken.None, LIMIT).Where(o=>o.ActualFileSnapshot.Files.Any(file=>file.SignatureRequests.Any(x=>!x.Signs.Any()))))
                {
                    Welletec.Pilot.Core.UpdateScripts.S20170420.UpdateObject(dObject);
                    await objectUpdater.UpdateAsync(dObject);
                }
            }
        }
    }
}
