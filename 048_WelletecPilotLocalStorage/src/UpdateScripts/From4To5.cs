/*
 * Creates the full-text index and fills it only from objects in the recycle bin, using the entries
 * that From6To7.GetIndexiesForFullTextSearch builds for each one.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From4To5
    {
        public const string UPDATE =
@"
PRAGMA user_version = 20140618;
";
        public static void PreUpdate(SQLiteConnection connection)
        {
            // The full-text index is created here, before objects are re-indexed into it.
            using (var creator = new IndexCreator(connection))
                creator.Create("indx_full_text_search");

            using (var selector = new ObjectsAllSelector(connection))
            using (var updater = new IndexUpdater(connection))
            {
                foreach (DObject obj in selector.Select())
                {
                    // Objects outside the recycle bin are not touched here.
                    if (obj.IsInRecycleBin)
                    {
                        // Each tuple supplies the three arguments of IndexUpdater.Update, in
                        // order.
                        foreach (var index in From6To7.GetIndexiesForFullTextSearch(obj))
                            updater.Update(index.Item1, index.Item2, index.Item3);
                    }
                }
            }
        }
    }
}
