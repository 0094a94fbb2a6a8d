/*
 * Loads the main database's metadata through MetadataSelector. It passes that metadata to the
 * shared core step of the same name, together with a callback that writes metadata back through
 * MetadataUpdater on this connection.
 */
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;
using System.Threading.Tasks;


namespace Welletec.Pilot.Server.UpdateScripts
{
    using Core = Welletec.Pilot.Core.UpdateScripts;

    class s20210405 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20210405;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var metadata = await metadataSelector.SelectAsync();
                await Core.s20210405.UpdateAsync(metadata, m => metadataUpdater.UpdateAsync(m));
            }
        }
    }
}
