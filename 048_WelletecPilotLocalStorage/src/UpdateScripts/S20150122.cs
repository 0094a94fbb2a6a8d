/*
 * Walks every object in the local database and, when its current files or the files of any of its
 * earlier snapshots include one named PilotSignatureDefinitions, sets its LastChange to -1 and
 * writes it back.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20150122 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20150122; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            List<Guid> allObjects;

            // The full id list is read into memory first, so the enumerating selector is disposed
            // before objects are read and updated one by one.
            using (var allObjectsSelector = new ObjectsAllGuidsSelector(connection))
                allObjects = allObjectsSelector.SelectAsync().GetAwaiter().GetResult().ToList();

            using (var selector = new ObjectSelector(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                foreach (var o in allObjects)
                {
                    var obj = selector.Select(o);
                    if (obj.Files.Union(obj.PreviousFileSnapshots.SelectMany(x => x.Files)).Any(x => x.Name == "PilotSignatureDefinitions"))
                    {
                        obj.LastChange = -1;
                        updater.Update(obj);
                    }
                }
            }
        }
    }
}
