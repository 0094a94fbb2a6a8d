/*
 * Renames the attribute with the GUID-suffixed title name to "$Title" on the File and
 * Project_folder types. A shared core routine then updates the objects of those types. The
 * metadata is saved with a raised version only after the objects have been updated, so if the
 * object update throws, the metadata stays unsaved.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20230116_FileAndFolderAttrName : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20230116;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connection.AsConnectionPool()))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var metaUpdater = new MetadataUpdater(connection))
            using (var metaSelector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var meta = await metaSelector.SelectAsync();
                // If neither type exists the list is empty, but the version is still raised and
                // the metadata saved.
                var types = meta.Types.Where(x => x.Name == "File" || x.Name == "Project_folder").ToList();
                foreach (var mType in types)
                {
                    // Types that lack this attribute are left unchanged.
                    var attr = mType.Attributes.FirstOrDefault(x => x.Name == "Title 4C281306-E329-423A-AF45-7B39EC30273F");
                    if (attr != null)
                        attr.Name = "$Title";
                }
                meta.Version++;
                // Receives the ids of the matched types and the updater's save method as a
                // delegate.
                await Welletec.Pilot.Core.UpdateScripts.S20230116_FileAndFolderAtrNameCore
                    .UpdateObjectsAsync(
                        objectAllSelectorLimit,
                        guidsSelector,
                        objectUpdater.UpdateAsync, 
                        types.Select(x => x.Id).ToList()
                        );
                await metaUpdater.UpdateAsync(meta);

            }
        }
    }    
}
