/*
 * Marks metadata types as services through IsService. This covers types already of Kind Service,
 * type id 0, and a fixed list of built-in type names. PreUpdate loads the metadata and returns if
 * there is none, then sets the flag on matching types, raises the metadata version and saves it.
 * The flag is only ever set to true, so other types keep their stored value. The SQL text only
 * changes user_version.
 */
using System;
using System.Data.SQLite;

using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From26To27
    {
        public const string UPDATE = @"
PRAGMA user_version = 201506152;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection))
            using (var metadataUpdater = new MetadataUpdater(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null) return;

                foreach (var mType in metadata.Types)
                {
                    if (mType.Kind == TypeKind.Service)
                        mType.IsService = true;

                    if (mType.Id == 0 || mType.Name == "File" || mType.Name == "Project_folder" ||
                        mType.Name == "Task" || mType.Name == "Chat_type" || mType.Name == "Chat_message_type" ||
                        mType.Name == "Task_Folder" || mType.Name == "Task_Stage" || mType.Name == "Task_Workflow")
                        mType.IsService = true;
                }

                metadata.Version++;

                metadataUpdater.Update(metadata);
            }
        }
    }
}
