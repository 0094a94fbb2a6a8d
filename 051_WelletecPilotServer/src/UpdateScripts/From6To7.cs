/*
 * Marks only the Project type as mountable and builds indx_project_items from existing objects.
 * PreUpdate works in three phases. First it rewrites IsMountable on every type, saves the metadata
 * and remembers the File and Project_folder types. Second it creates the index. Third, if both
 * types exist, it adds every object of either type to the index under key true. Without stored
 * metadata, nothing is done, not even index creation.
 */
using System.Linq;
using System.Data.SQLite;

using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From6To7
    {
        public const string UPDATE = @"
PRAGMA user_version = 20140617;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            MType fileType;
            MType projectFolderType;

            using (var metadataSelector = new MetadataSelector(connection))
            using (var metadataUpdater = new MetadataUpdater(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null) return;

                foreach (var type in metadata.Types)
                {
                    // This assigns rather than only setting true, so every type other than Project
                    // is cleared to false.
                    type.IsMountable = type.Name == "Project";
                }

                metadataUpdater.Update(metadata);

                fileType = metadata.Types.FirstOrDefault(x => x.Name == "File");
                projectFolderType = metadata.Types.FirstOrDefault(x => x.Name == "Project_folder");
            }

            using (var indexCreator = new IndexCreator(connection))
            {
                indexCreator.Create("indx_project_items");
            }

            // The index has already been created, so it stays empty when either type is missing.
            if (fileType == null || projectFolderType == null) return;
            using(var objectsAllSelector = new ObjectsAllSelector(connection))
            using (var indexUpdater = new IndexUpdater(connection))
            {
                foreach (var dobject in objectsAllSelector.Select())
                {
                    if (dobject.TypeId == projectFolderType.Id || dobject.TypeId == fileType.Id)
                    {
                        indexUpdater.Update("indx_project_items", true, dobject.Id);
                    }
                }
            }
        }
    }
}
