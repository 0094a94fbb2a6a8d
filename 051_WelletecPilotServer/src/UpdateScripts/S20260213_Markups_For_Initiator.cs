/*
 * Upgrades a SQLite database for the Markups_For_Initiator step by running
 * S20260213_Markups_For_Initiator_Base with a metadata selector and updater built on the given
 * connection.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20260213_Markups_For_Initiator : DatabaseUpdateScript
{
    /// <summary>
    /// The target version is the base script's Version constant, not a literal.
    /// </summary>
    public override int PragmaToVersion => S20260213_Markups_For_Initiator_Base.Version;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using (var metadataUpdater = new MetadataUpdater(connection))
        using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
        {
            await S20260213_Markups_For_Initiator_Base.UpdateAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
        }
    }
}
