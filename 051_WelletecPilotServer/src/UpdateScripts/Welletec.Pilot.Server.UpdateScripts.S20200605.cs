/*
 * Loads the metadata, renames the quoted trigger "DocumentSignatureRequestCreated" to
 * "DocumentSignatureRequestChanged" in each automation script's Triggers text, and then saves the
 * metadata with its version raised by one.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20200605 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200605;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            using (var metadataUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                if (metadata == null)
                    return;
                foreach (var automationScript in metadata.AutomationConfig)
                {
                    // Matching the name with its quotes leaves longer names that only contain it
                    // untouched; a null Triggers stays null.
                    automationScript.Triggers = automationScript.Triggers?.Replace("\"DocumentSignatureRequestCreated\"",
                        "\"DocumentSignatureRequestChanged\"");
                }

                // The version is raised and the metadata saved even when no script contained the
                // old trigger name.
                metadata.Version++;
                await metadataUpdater.UpdateAsync(metadata);
            }
        }
    }
}
