/*
 * Marks only the type named Project as mountable and saves the metadata. It then creates
 * indx_project_items and adds every object of the File or Project_folder types to that index with
 * the value true. With no stored metadata it stops before creating the index; if either type is
 * missing, the index is created but left unfilled.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From3To4
    {
        public const string UPDATE =
@"
PRAGMA user_version = 20140507;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            MType fileType, projectFolderType;
            DMetadata metadata;
            using (var selector = new MetadataSelector(connection))
            using (var updater = new MetadataUpdater(connection))
            {
                metadata = selector.Select();
                if (metadata == null)
                    return;

                foreach (var type in metadata.Types)
                {
                    // Every type is assigned, so types other than Project are explicitly set to
                    // not mountable.
                    type.IsMountable = type.Name == "Project";
                }

                updater.Update(metadata);

                fileType = metadata.Types.FirstOrDefault(x => x.Name == "File");
                projectFolderType = metadata.Types.FirstOrDefault(x => x.Name == "Project_folder");
            }
            using (var creator = new IndexCreator(connection))
                creator.Create("indx_project_items");

            // Both type ids are needed by the filter below.
            if (fileType == null || projectFolderType == null)
                return;

            using (var selector = new ObjectsAllSelector(connection))
            using (var updater = new IndexUpdater(connection))
            {
                var objects = selector.Select();
                foreach (DObject obj in objects)
                {
                    if (obj.TypeId == projectFolderType.Id || obj.TypeId == fileType.Id)
                        updater.Update("indx_project_items", true, obj.Id);
                }
            }
        }
    }
}
