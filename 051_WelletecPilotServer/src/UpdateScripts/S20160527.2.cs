/*
 * Gives the "File" and "Project_folder" metadata types a single required "$Title" dependency
 * attribute in place of their old attribute lists, renames the folder title and saves the
 * metadata. UpdateMainAsync reads the metadata once. UpdateFile and UpdateFolder then change the
 * same in-memory object. Its Version is incremented before one write through MetadataUpdater.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20160527 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20160527; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var metadataSelector = new MetadataSelector(connectionPool))
            using (var metadataUpdater = new MetadataUpdater(connection))
            {
                var meta = await metadataSelector.SelectAsync();
                if (meta == null)
                    throw new Exception("Failed to read metadata.");

                UpdateFile(meta);
                UpdateFolder(meta);

                // The version is raised once for both edits, just before the single save.
                meta.Version++;
                await metadataUpdater.UpdateAsync(meta);
            }
        }

        private static void UpdateFile(DMetadata metadata)
        {
            // Without a "File" type this step changes nothing, and the folder step still runs.
            var file = metadata.Types.FirstOrDefault(x => x.Name == "File");
            if (file == null)
                return;
            // Clearing first drops every earlier attribute of the type, leaving exactly the one
            // added below.
            file.Attributes.Clear();
            var newAttribute = new MAttribute
            {
                Type = MAttrType.mattrDependency,
                Name = "$Title",
                Title = "Name",
                Obligatory = true,
                DisplaySortOrder = 1,
                DisplayHeight = 1
            };
            file.Attributes.Add(newAttribute);
        }

        private static void UpdateFolder(DMetadata metadata)
        {
            var folder = metadata.Types.FirstOrDefault(x => x.Name == "Project_folder");
            if (folder == null)
                return;

            // Only the exact title "Project folder" is renamed; any other title is kept.
            if (folder.Title == "Project folder")
                folder.Title = "Folder";

            folder.Attributes.Clear();
            var newAttribute = new MAttribute
            {
                Type = MAttrType.mattrDependency,
                Name = "$Title",
                Title = "Name",
                Obligatory = true,
                DisplaySortOrder = 1,
                DisplayHeight = 1
            };
            folder.Attributes.Add(newAttribute);
        }
    }
}
