/*
 * Copies each metadata type's IsMountable flag into IsProject, then raises the metadata version
 * and saves it.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20170520 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20170520; }
        }
    
        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metaStorage = new MetadataSelector(connection.AsConnectionPool()))
            using (var metaUpdater = new MetadataUpdater(connection))
            {
                var meta = await metaStorage.SelectAsync();

                foreach (var type in meta.Types)
                {
                    // Any existing IsProject value is overwritten, so afterwards a type is a
                    // project exactly when it is mountable.
                    type.IsProject = type.IsMountable;
                }

                meta.Version++;
                await metaUpdater.UpdateAsync(meta);
            }
        }
    }
}
