/*
 * Finds objects whose file snapshots share a creation time and repairs them. PreUpdateAsync pages
 * through all objects by limit and offset. It collects each object in which two snapshots, the
 * actual one included, have equal Created values. Only after the scan ends does it pass each
 * collected object to the core S20160513.UpdateObj and write it back with ObjectUpdaterOld.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20160513 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20160513; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            await PreUpdateAsync(connection, 10000);
        }

        public static async Task PreUpdateAsync(SQLiteConnection connection, int limit)
        {
            using (var storage = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                var badObjects = new List<DObject>();
                var offset = 0;
                // Paging stops at the first empty page; with limit 10000 the reads use offsets 0,
                // 10000, 20000 and so on.
                var snapshots = await storage.SelectAsync(limit, offset, CancellationToken.None);
                while (snapshots.Any())
                {
                    foreach (var obj in snapshots)
                    {
                        var fileSnapshots = new List<DFilesSnapshot>();
                        fileSnapshots.AddRange(obj.PreviousFileSnapshots);
                        fileSnapshots.Add(obj.ActualFileSnapshot);
                        // Example: snapshots created at times A, B, A group into {A, A} and {B},
                        // and the group of two marks the object as bad.
                        if (fileSnapshots.GroupBy(c => c.Created).Any(grp => grp.Count() > 1))
                        {
                            badObjects.Add(obj);
                        }
                    }

                    offset += limit;
                    snapshots = await storage.SelectAsync(limit, offset, CancellationToken.None);
                }

                // Writes wait until the scan is over, so the list holds every bad object in memory
                // at once.
                foreach (var badObject in badObjects)
                {
                    global::Welletec.Pilot.Core.UpdateScripts.S20160513.UpdateObj(badObject);
                    await objectUpdater.UpdateAsync(badObject);
                }
            }
        }
    }
}
