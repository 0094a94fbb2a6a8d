/*
 * Renames the attribute whose name is "Title 4C281306-E329-423A-AF45-7B39EC30273F" to "$Title" on
 * the File and Project_folder types. It then bumps the metadata version and has a shared core
 * routine update the stored objects of those types. The metadata is saved only after that object
 * pass completes.
 */
using Welletec.Pilot.Core.UpdateScripts;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20230116_FileAndFolderAttrName : DatabaseUpdateScript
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

                var types = meta.Types.Where(x => x.Name == "File" || x.Name == "Project_folder").ToList();

                foreach (var type in types)
                {
                    var attr = type.Attributes.FirstOrDefault(x => x.Name == "Title 4C281306-E329-423A-AF45-7B39EC30273F");
                    // Types without that attribute are left as they are, but their ids are still
                    // passed to the object update.
                    if (attr != null)
                    {
                        attr.Name = "$Title";
                    }
                }
                // The version is raised even when no attribute was renamed.
                meta.Version++;
              
                // The core routine is given the updater's UpdateAsync as a delegate, so it writes
                // objects through this SQLite connection.
                await S20230116_FileAndFolderAtrNameCore.UpdateObjectsAsync(objectAllSelectorLimit, guidsSelector, objectUpdater.UpdateAsync, types.Select(x => x.Id).ToList());
                await metaUpdater.UpdateAsync(meta);
            }
        }
    }
}
