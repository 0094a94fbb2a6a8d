/*
 * Renames a trigger event in every automation script: the quoted token
 * "DocumentSignatureRequestCreated" in each script's Triggers becomes
 * "DocumentSignatureRequestChanged", and null Triggers stay null. When metadata exists, its
 * version is bumped and it is saved whether or not any script held the token.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.UpdateScripts.Utils;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20200605 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200605;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            using(var metadataUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                if (metadata == null)
                    return;
                foreach (var automationScript in metadata.AutomationConfig)
                {
                    // Matching the quotes as well means only the whole event name is replaced, not
                    // a longer name that starts with it.
                    automationScript.Triggers = automationScript.Triggers?.Replace("\"DocumentSignatureRequestCreated\"", "\"DocumentSignatureRequestChanged\"");
                }
                metadata.Version += 1;
                await metadataUpdater.UpdateAsync(metadata);
            }
        }
    }
}
