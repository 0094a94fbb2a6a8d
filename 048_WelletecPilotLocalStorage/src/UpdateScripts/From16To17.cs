/*
 * Flags objects that carry a file named PilotSignatureDefinitions, in their current files or in
 * any snapshot, by setting LastChange to -1 and saving them. The id list is read fully and its
 * selector disposed before objects are loaded and written.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From16To17
    {
        public const string UPDATE =
@"
PRAGMA user_version = 20150122;
";
        public static void PreUpdate(SQLiteConnection connection)
        {
            IEnumerable<Guid> guidsList;
            using (var selector = new ObjectsAllGuidsSelector(connection))
            {
                guidsList = selector.Select().ToList();
            }

            using (var objectSelector = new ObjectSelector(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                foreach (Guid objectId in guidsList)
                {
                    var obj = objectSelector.Select(objectId);
                    // Union merges current and snapshot files, so a match in either place counts.
                    var hasPilotSignature = obj.Files.Union(obj.FilesSnapshots.SelectMany(x => x.Files))
                        .Any(x => x.Name == "PilotSignatureDefinitions");
                    if (hasPilotSignature)
                    {
                        // marked object that was not updated and need to be updated
                        obj.LastChange = -1;
                        updater.Update(obj);
                    }
                }
            }
        }
    }
}
