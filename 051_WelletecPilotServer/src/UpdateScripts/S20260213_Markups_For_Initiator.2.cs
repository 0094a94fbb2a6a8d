/*
 * Applies the core upgrade that adds markups for the initiator, letting the base script read the
 * current metadata and save its changed form through the selector and updater created here for
 * this connection.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts;

class S20260213_Markups_For_Initiator : DatabaseUpdateScript
{
    /// <summary>
    /// Target version is defined by the core base script.
    /// </summary>
    public override int PragmaToVersion => Welletec.Pilot.Core.UpdateScripts.S20260213_Markups_For_Initiator_Base.Version;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using var metadataUpdater = new MetadataUpdater(connection);
        using var metadataSelector = new MetadataSelector(connection.AsConnectionPool());
        await Welletec.Pilot.Core.UpdateScripts.S20260213_Markups_For_Initiator_Base.UpdateAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
    }
}
