/*
 * Finds objects whose file snapshots share a creation time and rewrites them. Objects are read in
 * pages of the given size until an empty page comes back. For each object, the previous snapshots
 * and the actual snapshot are grouped by Created, and any shared timestamp marks the object. The
 * marked objects are passed to the Core S20160513 UpdateObj and written back only after every page
 * has been read.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using Welletec.Pilot.Core;
    using Welletec.Pilot.Core.UpdateScripts;
    using DataClasses;
    using DataModifier;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class S20160513 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20160513;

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
                var selectedObjects = await storage.SelectAsync(limit, offset, CancellationToken.None);
                while (selectedObjects.Any())
                {
                    foreach (var selectedObject in selectedObjects)
                    {
                        var snapshots = new List<DFilesSnapshot>();
                        snapshots.AddRange(selectedObject.PreviousFileSnapshots);
                        snapshots.Add(selectedObject.ActualFileSnapshot);
                        // Example: snapshots created at 10:00, 10:05 and 10:05 form a group of two
                        // at 10:05, so the object is marked. All distinct times leave it unmarked.
                        if (snapshots.GroupBy(c => c.Created).Any(grp => grp.Count() > 1))
                        {
                            badObjects.Add(selectedObject);
                        }
                    }

                    // The offset grows by the page size, so with limit 10000 the pages start at 0,
                    // 10000, 20000 and so on.
                    offset += limit;
                    selectedObjects = await storage.SelectAsync(limit, offset, CancellationToken.None);
                }

                foreach (var badObject in badObjects)
                {
                    global::Welletec.Pilot.Core.UpdateScripts.S20160513.UpdateObj(badObject);
                    await objectUpdater.UpdateAsync(badObject);
                }
            }
        }
    }
}
