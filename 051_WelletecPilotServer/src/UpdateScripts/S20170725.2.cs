/*
 * Changes the kind of every metadata type from Service to System. It returns without writing when
 * the metadata is missing or when no type has the Service kind. The version is raised and the
 * metadata saved only when at least one type changes.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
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
                if (meta == null)
                {
                    return;
                }

                var hasAbstractType = meta.Types.Any(t => t.Kind == TypeKind.Service);
                if (!hasAbstractType)
                {
                    return;
                }

                // Types of any other kind are left as they are.
                foreach (var type in meta.Types)
                {
                    if (type.Kind != TypeKind.Service) continue;
                    type.Kind = TypeKind.System;
                }

                meta.Version++;
                await metaUpdater.UpdateAsync(meta);
            }
        }
    }
}
