/*
 * Builds a full-text search index while the SQL script itself only raises user_version. PreUpdate
 * creates the indx_full_text_search index in its own scope. It then walks the objects from
 * ObjectsAllSelector and passes each word yielded by GetIndexiesForFullTextSearch to IndexUpdater
 * as an index name, word and object id entry.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From6To7
    {
        public const string UPDATE =
@"
PRAGMA user_version = 201406191;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var indexCreator = new IndexCreator(connection))
            {
                indexCreator.Create("indx_full_text_search");
            }
            using (var allObjectsSelector = new ObjectsAllSelector(connection))
            using (var indexUpdater = new IndexUpdater(connection))
            {
                var objects = allObjectsSelector.Select();
                foreach (var obj in objects)
                {
                    if (!obj.IsInRecycleBin)
                        continue;
                    foreach (var tuple in GetIndexiesForFullTextSearch(obj))
                    {
                        indexUpdater.Update(tuple.Item1, tuple.Item2, tuple.Item3);
                    }
                }
            }
        }

        /// <summary>
        /// The method is a lazy iterator, so nothing runs until the caller enumerates it. Objects
        /// with TypeId 1 yield nothing. For any other object, each attribute outside the
        /// not-indexed set that has a non-empty string value is lowercased and split on
        /// Constants.Separators, with empty pieces dropped. For example, "Main Well" yields "main"
        /// and "well" if space is a separator. Repeated words are yielded once per occurrence.
        /// </summary>
        public static IEnumerable<Tuple<string, string, System.Guid>> GetIndexiesForFullTextSearch(DObject obj)
        {
            if (obj.TypeId != 1)
            {
                var notIndexedAttributes = SystemAttributes.GetNotIndexedAttributes().ToArray();
                foreach (var attributeToValue in obj.Attributes)
                {
                    if (notIndexedAttributes.Contains(attributeToValue.Key))
                        continue;
                    var strValue = attributeToValue.Value.StrValue;
                    if (string.IsNullOrEmpty(strValue))
                        continue;

                    var splitedValue = strValue.ToLower().Split(Constants.Separators, System.StringSplitOptions.RemoveEmptyEntries);
                    foreach (var str in splitedValue)
                    {
                        yield return Tuple.Create("indx_full_text_search", str, obj.Id);
                    }
                }
            }
        }
    }
}
