/*
 * Walks every stored object in batches and picks those whose actual file snapshot holds a
 * signature request with no signs. Each picked object goes through the core S20170420.UpdateObject
 * and is saved back through the old-format updater.
 */
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    using DataClasses;
    using System.Data.SQLite;
    using System.Threading;
    using System.Threading.Tasks;

    public class S20170420 : DatabaseUpdateScript
    {
        private const int LIMIT = 10000;

        public override int PragmaToVersion
        {
            get { return 20170420; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var storage = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                // The filter runs before any update, so objects without such a request are neither
                // changed nor rewritten. LIMIT is passed as the batch limit, and the walk cannot
                // be cancelled.
                foreach (var selectedObject in storage.EnumerateToUpdate(guidsSelector, CancellationToken.None, LIMIT)
                                                      .Where(o => o.ActualFileSnapshot.Files.Any(file => file.SignatureRequests.Any(x => !x.Signs.Any()))))
                {
                    Welletec.Pilot.Core.UpdateScripts.S20170420.UpdateObject(selectedObject);
                    await objectUpdater.UpdateAsync(selectedObject);
                }
            }
        }
    }
}
