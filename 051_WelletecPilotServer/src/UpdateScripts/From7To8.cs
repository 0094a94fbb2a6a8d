/*
 * Ensures indx_project_items exists and writes full-text search entries for objects in the recycle
 * bin. PreUpdate creates the index and then walks all objects. It skips those not in the recycle
 * bin and writes each (index name, word, object id) entry produced by
 * GetIndexiesForFullTextSearch. From9To10 calls the same method for its own pass.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Linq;

using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From7To8
    {
        public const string UPDATE = @"
PRAGMA user_version = 20140618;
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
                    if (obj.IsInRecycleBin == false) continue;
                    foreach (var tuple in GetIndexiesForFullTextSearch(obj))
                    {
                        indexUpdater.Update(tuple.Item1, tuple.Item2, tuple.Item3);
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields indx_full_text_search entries. Objects with type id 1 give none.
        /// Attributes in the not-indexed set are skipped, as are null or empty string values. Each
        /// remaining value is lowercased and split on Constants.Separators, with empty pieces
        /// dropped. For example, if space is a separator, "Main Main Well" yields "main" twice and
        /// "well" once, since repeated words are not removed.
        /// </summary>
        public static IEnumerable<Tuple<string, string, Guid>> GetIndexiesForFullTextSearch(DObject obj)
        {
            if (obj.TypeId == 1)
                yield break;

            foreach (var attribute in obj.Attributes)
            {
                if (SystemAttributes.GetNotIndexedAttributes().Contains(attribute.Key))
                    continue;

                var fullTest = attribute.Value.StrValue;
                if (String.IsNullOrEmpty(fullTest)) continue;

                foreach (var key in fullTest.ToLower().Split(Constants.Separators, StringSplitOptions.RemoveEmptyEntries))
                {
                    yield return Tuple.Create("indx_full_text_search", key, obj.Id);
                }
            }
        }
    }
}
