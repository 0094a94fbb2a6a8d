/*
 * Sets Kind to FileType on every metadata type whose name is exactly "File" or "Project_folder",
 * then writes the whole metadata back; if no metadata is stored, it returns without writing
 * anything.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Mark types File and Folder as file types
    /// </summary>
    static class From11To12
    {
        public const string UPDATE = @"
PRAGMA user_version = 20140623;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection))
            {
                using (var updater = new MetadataUpdater(connection))
                {
                    var meta = selector.Select();
                    if (meta == null)
                        return;
                    foreach (var type in meta.Types)
                    {
                        // This is an ordinal, case-sensitive match, so names such as "file" or
                        // "Project_Folder" stay unchanged.
                        if (type.Name == "File" || type.Name == "Project_folder")
                        {
                            type.Kind = TypeKind.FileType;
                        }
                    }
                    // The metadata is saved even when no type matched.
                    updater.Update(meta);
                }
            }
        }
    }
}
