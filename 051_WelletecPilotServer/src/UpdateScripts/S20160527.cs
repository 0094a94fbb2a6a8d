/*
 * Trims the File and Project_folder types down to a single attribute. The metadata is read, and
 * each type found by exact name loses all its attributes and gets a mandatory string attribute
 * named $Title with title Name. A type that is absent is left alone. The metadata version is then
 * raised by one and the metadata is saved.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using Welletec.Pilot.Core;
    using DataClasses;
    using DataModifier;
    using System;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading.Tasks;

    public class S20160527 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20160527;
        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            using (var metadataUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                if (metadata == null)
                    throw new Exception("Failed to read metadata.");

                UpdateFile(metadata);
                UpdateFolder(metadata);

                // The version is raised before the save so the stored metadata carries the new
                // number. It is raised even when neither type exists.
                metadata.Version++;
                await metadataUpdater.UpdateAsync(metadata);
            }
        }

        private static void UpdateFile(DMetadata metadata)
        {
            var file = metadata.Types.FirstOrDefault(x => x.Name == "File");
            if (file == null) return;

            // Clearing drops every existing attribute definition of the type, not only the ones
            // that clash with $Title.
            file.Attributes.Clear();
            var attributeName = new MAttribute
            {
                Type = MAttrType.String,
                Name = "$Title",
                Title = "Name",
                Obligatory = true,
                DisplaySortOrder = 1,
                DisplayHeight = 1
            };

            file.Attributes.Add(attributeName);
        }

        private static void UpdateFolder(DMetadata metadata)
        {
            var folder = metadata.Types.FirstOrDefault(x => x.Name == "Project_folder");
            if (folder == null) return;
            // Only the exact title Project folder is renamed; any other title is kept as it is.
            if (folder.Title == "Project folder")
            {
                folder.Title = "Folder";
            }
            folder.Attributes.Clear();
            var attributeName = new MAttribute
            {
                Type = MAttrType.String,
                Name = "$Title",
                Title = "Name",
                Obligatory = true,
                DisplaySortOrder = 1,
                DisplayHeight = 1
            };

            folder.Attributes.Add(attributeName);
        }
    }
}
