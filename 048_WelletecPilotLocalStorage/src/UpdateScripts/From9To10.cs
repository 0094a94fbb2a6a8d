/*
 * PreUpdate reclassifies metadata before the SQL script raises user_version. It reads the stored
 * metadata, marks types named File or Project_folder as TypeKind.System, and writes the whole
 * metadata back through MetadataUpdater.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From9To10
    {
        public const string UPDATE =
@"
PRAGMA user_version = 20140623;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var metaSelector = new MetadataSelector(connection))
            using (var metaUpdater = new MetadataUpdater(connection))
            {
                var meta = metaSelector.Select();
                // When no metadata is stored there is nothing to reclassify, so no update is
                // written.
                if (meta == null)
                    return;
                foreach (var type in meta.Types)
                {
                    if (type.Name == "File" || type.Name == "Project_folder")
                        type.Kind = TypeKind.System;
                }
                metaUpdater.Update(meta);
            }
        }
    }
}
