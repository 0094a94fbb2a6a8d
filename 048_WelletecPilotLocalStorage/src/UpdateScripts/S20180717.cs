/*
 * Migration step for version 20180717 that passes the metadata, its UserStates and all objects to
 * the core S20180717 UpdateAsync, then saves the metadata. Nothing is done when no metadata is
 * stored.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20180717 : UpdateDatabaseScript
    {
        public override long Version => 20180717;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection))
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var updater = new ObjectUpdater(connection))
            using (var ids = new ObjectsAllGuidsSelector(connection))
            using (var selector = new ObjectsAllSelectorLimit(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null)
                    return;

                // The metadata is saved only after this pass completes; if it throws, that save
                // does not run.
                Welletec.Pilot.Core.UpdateScripts.S20180717.UpdateAsync(metadata, updater.UpdateAsync, selector, ids, metadata.UserStates)
                    .GetAwaiter().GetResult();
                metadataUpdater.Update(metadata);
            }
        }
    }
}
