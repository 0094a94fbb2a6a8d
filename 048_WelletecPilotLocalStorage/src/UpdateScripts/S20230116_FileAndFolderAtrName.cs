/*
 * Migrates to version 20230116 by collecting the ids of metadata types named File or
 * Project_folder. It passes them, along with the object selectors and the updater's UpdateAsync,
 * to the shared core routine and blocks until it finishes. Without stored metadata nothing runs.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    public class S20230116_FileAndFolderAtrName : UpdateDatabaseScript
    {
        public override long Version => 20230116;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var updater = new ObjectUpdater(connection))
            using (var allSelector = new ObjectsAllSelectorLimit(connection))
            using (var allGuidsSelector = new ObjectsAllGuidsSelector(connection))
            using (var mselector = new MetadataSelector(connection))
            {
                var metadata = mselector.Select();
                if (metadata == null)
                    return;

                // The names are matched exactly and case-sensitively. If neither type exists, an
                // empty id list is passed on.
                var fnameTypesIds = metadata.Types.Where(x => x.Name == "File" || x.Name == "Project_folder").ToList();

                S20230116_FileAndFolderAtrNameCore.UpdateObjectsAsync(
                    allSelector,
                    allGuidsSelector,
                    updater.UpdateAsync,
                    fnameTypesIds.Select(x => x.Id).ToList()).GetAwaiter().GetResult();
            }
        }
    }
}
