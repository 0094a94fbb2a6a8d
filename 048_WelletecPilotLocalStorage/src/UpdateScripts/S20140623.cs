/*
 * For version 20140623, reads the stored metadata and sets the File and Project_folder types to
 * TypeKind.UsePreviousIfExist, then saves the metadata back. When no metadata is stored, it
 * returns without writing anything.
 */
using System.Linq;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20140623 : UpdateDatabaseScript
    {
        public override long Version { get { return 20140623; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (MetadataSelector selector = new MetadataSelector(connection))
            using (MetadataUpdater updater = new MetadataUpdater(connection))
            {
                DMetadata metadata = selector.Select();
                if (metadata == null)
                    return;

                foreach (MType t in metadata.Types)
                {
                    // The names must match exactly and case-sensitively; all other types keep
                    // their current kind.
                    if (t.Name == "File" || t.Name == "Project_folder")
                        t.Kind = TypeKind.UsePreviousIfExist;
                }

                updater.Update(metadata);
            }
        }
    }
}
