/*
 * Builds indx_types from the type ids of File and Project_folder. It then reads back every id
 * stored in that index under true and adds each object whose type id is among them to
 * indx_project_items. Without metadata it returns before creating any index.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From5To6
    {
        public const string UPDATE =
@"
PRAGMA user_version = 20140619;
";
        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection))
            using (var selector = new IndexSelector(connection))
            using (var updater = new IndexUpdater(connection))
            using (var objectsAllSelector = new ObjectsAllSelector(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null)
                    return;

                using (var creator = new IndexCreator(connection))
                    creator.Create("indx_types");

                foreach (MType type in metadata.Types)
                {
                    if (type.Name == "File" || type.Name == "Project_folder")
                        updater.Update("indx_types", true, type.Id);
                }

                // Reading the index back, rather than reusing the ids just written, also includes
                // any other type ids stored under true; the HashSet gives constant-time lookups
                // per object.
                var types = new HashSet<int>(selector.SelectInt("indx_types", true));
                foreach (DObject obj in objectsAllSelector.Select())
                {
                    if (types.Contains(obj.TypeId))
                        updater.Update("indx_project_items", true, obj.Id);
                }
            }
        }
    }
}
