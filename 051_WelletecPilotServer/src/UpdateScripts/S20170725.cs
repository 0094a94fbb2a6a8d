/*
 * Converts every metadata type of kind Layout to kind Object and saves the metadata as a new
 * version.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using DataClasses;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading.Tasks;

    internal class S20170725 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20170725; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var metaStorage = new MetadataSelector(connectionPool))
            using (var metaUpdater = new MetadataUpdater(connection))
            {
                var meta = await metaStorage.SelectAsync();
                // With no metadata or no Layout type, the step ends without writing, so the
                // version number stays unchanged.
                if (meta == null
                    || !meta.Types.Any(t => t.Kind == TypeKind.Layout))
                {
                    return;
                }

                foreach (var mType in meta.Types)
                {
                    // Only Layout types change; every other kind keeps its value.
                    if (mType.Kind == TypeKind.Layout)
                        mType.Kind = TypeKind.Object;
                }

                meta.Version++;
                await metaUpdater.UpdateAsync(meta);
            }
        }
    }
}
