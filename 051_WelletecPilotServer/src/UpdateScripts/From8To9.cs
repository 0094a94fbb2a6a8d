/*
 * Records File and Project_folder as mountable types in indx_types, then adds every object whose
 * type is listed there to indx_project_items. PreUpdate loads the metadata and returns if there is
 * none. It then creates indx_types and writes those two type ids under key true. Next it reads all
 * ids under that key back into a set and checks every object against it.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Collections.Generic;

using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From8To9
    {
        public const string UPDATE = @"
PRAGMA user_version = 20140619;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection))
            using (var indexSelector = new IndexSelector(connection))
            using (var indexUpdater = new IndexUpdater(connection))
            using (var allObjectSelector = new ObjectsAllSelector(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null) return;
                
                using (var indexCreator = new IndexCreator(connection))
                {
                    indexCreator.Create("indx_types");
                }

                foreach (var type in metadata.Types)
                {
                    if (type.Name == "File" || type.Name == "Project_folder")
                    {
                        indexUpdater.Update("indx_types", true, type.Id);
                    }
                }

                // The read-back returns whatever ids the index holds under true, not only the two
                // written above. The HashSet makes each per-object check a constant-time lookup.
                var mountableTypes = new HashSet<int>(indexSelector.SelectInt("indx_types", true));

                foreach (var o in allObjectSelector.Select())
                {
                    if (mountableTypes.Contains(o.TypeId))
                    {
                        indexUpdater.Update("indx_project_items", true, o.Id);
                    }
                }
            }
        }
    }
}
