/*
 * Adds a string attribute to the report type in the metadata, then raises the metadata version by
 * one and saves the metadata. The new attribute is optional and hidden from the tree. The script
 * throws if the metadata cannot be read, and First throws if no type has the report name.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20200205 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200205;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            using (var metadataUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                if (metadata == null) throw new System.Exception("Failed to read metadata.");
                var reportType = metadata.Types.First(x => x.Name == "Report_6088AF81-061E-456E-9225-CF65B7B25368");
                reportType.Attributes.Add(new MAttribute()
                {
                    Title = "Report source types names",
                    Name = "Report_source_types_names_76e09b65-9785-40cc-986e-b35cd6c3a4fe",
                    Type = MAttrType.String,
                    ShowInTree = false,
                    Obligatory = false,
                });
                // The version is raised by one along with the added attribute, so a version of 41
                // is saved as 42.
                metadata.Version += 1;
                await metadataUpdater.UpdateAsync(metadata);
            }
        }
    }
}
