/*
 * Finds stored objects whose file snapshots share a creation time and rewrites them. Each such
 * object goes through Core.UpdateScripts.S20160513.UpdateObj, and every local change whose New
 * side is that object gets LastChange set to -1. Objects are read page by page, then the bad ones
 * are updated, and finally every local changeset is written back.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    //[251279] Отчет "Обобщение" появляется крайний раз. после изменения ранних
    public class S20160513 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20160513; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            // Uses pages of 10000 objects; the static overload lets callers pick another size.
            PreUpdate(connection, 10000);
        }

        public static void PreUpdate(SQLiteConnection connection, int limit)
        {
            using (var objSelector = new ObjectsAllSelectorLimit(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            using (var localSelector = new LocalChangesetSelector(connection))
            using (var localUpdater = new LocalChangesetUpdater(connection))
            {
                var csdatas = localSelector.Select().ToList();
                //меняем LastChange на -1 для объектов с одинаковыми датами и разным содержимым в снапшоте, последний добавленный должен оставить свой LastChange
                var badObjects = new List<DObject>();
                var offset = 0;
                // Pages by offset until a page comes back empty; with limit 10000, the reads start
                // at offsets 0, 10000, 20000 and so on.
                var objects = objSelector.SelectAsync(limit, offset, CancellationToken.None).GetAwaiter().GetResult().ToArray();
                while (objects.Any())
                {
                    foreach (var obj in objects)
                    {
                        var snapshots = new List<DFilesSnapshot>();
                        snapshots.AddRange(obj.PreviousFileSnapshots);
                        snapshots.Add(obj.ActualFileSnapshot);
                        // Previous snapshots plus the actual one are grouped by Created; for
                        // example, times T1, T1 and T2 give a group of two, so the object is
                        // collected.
                        if (snapshots.GroupBy(c => c.Created).Any(grp => grp.Count() > 1))
                            badObjects.Add(obj);
                    }
                    offset += limit;
                    objects = objSelector.SelectAsync(limit, offset, CancellationToken.None).GetAwaiter().GetResult().ToArray();
                }

                foreach (var badObject in badObjects)
                {
                    Core.UpdateScripts.S20160513.UpdateObj(badObject);

                    // Collected from the changeset list loaded at the start, so these edits reach
                    // the database through the final loop.
                    var newChanges = csdatas.SelectMany(x => x.Changes.Where(c => c.New.Id == badObject.Id)).ToList();
                    foreach (var newChange in newChanges)
                    {
                        newChange.New.LastChange = -1;
                    }

                    objectUpdater.Update(badObject);
                }

                // Every changeset is written back, including those with no changed entries.
                foreach (var localChangeset in csdatas)
                {
                    localUpdater.Update(localChangeset);
                }
            }
        }
    }
}
