/*
 * Loads the metadata and, if there is any, hands it to the core S20200727 routine together with
 * the object selector, the guid selector and a callback that saves each object through
 * ObjectUpdaterOld; the core routine does the actual changes. With no metadata, nothing is read or
 * written.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20200727 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200727;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var metadataSelector = new MetadataSelector(connectionPool))
            using (var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                if (metadata == null)
                    return;

                // The global:: prefix is needed because, inside this namespace, a plain S20200727
                // would resolve to this class and not to the core routine.
                await global::Welletec.Pilot.Core.UpdateScripts.S20200727.UpdateAsync(
                            o => objectUpdater.UpdateAsync(o),
                            objectAllSelectorLimit,
                            guidsSelector,
                            metadata);
            }
        }
    }
}
