/*
 * Reads the stored metadata, marks the types named File and Project_folder as system kind, and
 * writes the whole metadata back. The selector reads through a pool view of the same connection
 * the updater writes to. If no metadata is found, the script throws before anything is written.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20140623 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20140623;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            using (var metadataUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                if (metadata == null) throw new Exception("Failed to read metadata.");
                // set kind for folder types
                foreach (var type in metadata.Types)
                {
                    if (type.Name == "File" || type.Name == "Project_folder")
                        type.Kind = DataClasses.TypeKind.System;
                }
                await metadataUpdater.UpdateAsync(metadata);
            }
        }
    }
}
