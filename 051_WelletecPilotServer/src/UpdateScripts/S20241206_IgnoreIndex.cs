/*
 * Runs one database upgrade step on the main SQLite database by wrapping the connection in a
 * metadata reader and writer and passing their select and update methods to the core routine as
 * delegates.
 */
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20241206_IgnoreIndex : DatabaseUpdateScript
    {
        /// <summary>
        /// Taken from the core script's Version constant, so this step and the core routine report
        /// the same number.
        /// </summary>
        public override int PragmaToVersion => Core.UpdateScripts.S20241206_IgnoreIndex.Version;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // Reads go through a pool view of the connection, while writes use the connection
            // itself.
            using var metaSelector = new MetadataSelector(connection.AsConnectionPool());
            using var metaUpdater = new MetadataUpdater(connection);
            await Core.UpdateScripts.S20241206_IgnoreIndex.UpdateAsync(metaSelector.SelectAsync, metaUpdater.UpdateAsync);
        }
    }
}
