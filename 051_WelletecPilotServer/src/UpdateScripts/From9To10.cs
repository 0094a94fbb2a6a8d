/*
 * Repeats the From7To8 step: it ensures indx_project_items exists and writes full-text entries for
 * recycled objects through From7To8.GetIndexiesForFullTextSearch.
 */
using System.Data.SQLite;

using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From9To10
    {
        public const string UPDATE = @"
PRAGMA user_version = 201406191;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var indexCreator = new IndexCreator(connection))
            {
                indexCreator.Create("indx_project_items");
            }

            using (var objectsAllSelector = new ObjectsAllSelector(connection))
            using (var indexUpdater = new IndexUpdater(connection))
            {
                foreach (var obj in objectsAllSelector.Select())
                {
                    // As in From7To8, only objects in the recycle bin are indexed.
                    if (obj.IsInRecycleBin == false) continue;
                    foreach (var tuple in From7To8.GetIndexiesForFullTextSearch(obj))
                    {
                        indexUpdater.Update(tuple.Item1, tuple.Item2, tuple.Item3);
                    }
                }
            }
        }
    }
}
