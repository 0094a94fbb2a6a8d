/*
 * Adds an optional, non-tree string attribute to the report type's metadata, increments the
 * metadata version and saves the whole metadata.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Server.UpdateScripts.Scripts.Databases.Migrator;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20200205 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200205;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            using (var metadataUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                if (metadata == null)
                    throw new System.Exception("Failed to read metadata.");

                // First throws if no report type with this name exists, stopping the script.
                var reportType = metadata.Types.First(x => x.Name == "Report_6088AF81-061E-456E-9225-CF65B7B25368");
                reportType.Attributes.Add(new MAttribute
                {
                    Title = "Report source types names",
                    Name = "Report_source_types_names_76e09b65-9785-40cc-986e-b35cd6c3a4fe",
                    Type = MAttrType.String,
                    ShowInTree = false,
                    Obligatory = false
                });

                // The saved metadata carries a version one higher than the one read, so version 41
                // is written as 42.
                ++metadata.Version;

                await metadataUpdater.UpdateAsync(metadata);
            }
        }
    }
}
