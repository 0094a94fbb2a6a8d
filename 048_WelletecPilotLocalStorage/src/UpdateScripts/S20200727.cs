/*
 * Passes all stored objects, the guid selector and the stored metadata to this version's core
 * migration, which saves objects through ObjectUpdater.UpdateAsync. With no stored metadata, the
 * script exits without work. GetResult blocks until the asynchronous pass completes.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20200727 : UpdateDatabaseScript
    {
        public override long Version { get { return 20200727; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection))
            using (var objectsAllSelector = new ObjectsAllSelectorLimit(connection))
            using (var objectsGuidsSelecotr = new ObjectsAllGuidsSelector(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null)
                    return;
                Welletec.Pilot.Core.UpdateScripts.S20200727.UpdateAsync(o => updater.UpdateAsync(o), objectsAllSelector, objectsGuidsSelecotr, metadata)
                    .GetAwaiter()
                    .GetResult();
            }
        }
    }
}
