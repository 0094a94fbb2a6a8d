/*
 * Copies each metadata type's IsMountable flag into IsProject, overwriting any earlier IsProject
 * value, and saves the metadata under a version number one higher.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using DataClasses;
    using System.Data.SQLite;
    using System.Threading.Tasks;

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

                foreach (var mType in meta.Types)
                {
                    // This applies to every type, so types that are not mountable end up with
                    // IsProject false.
                    mType.IsProject = mType.IsMountable;
                }

                meta.Version++;
                await metaUpdater.UpdateAsync(meta);
            }
        }
    }
}
