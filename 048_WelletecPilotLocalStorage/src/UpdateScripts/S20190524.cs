/*
 * Runs this version's core migration over every stored object, passing the stored metadata along
 * with the object selectors. With no stored metadata, the script returns without touching any
 * objects.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20190524 : UpdateDatabaseScript
    {
        public override long Version { get { return 20190524; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            using (var objectsGuidsSelector = new ObjectsAllGuidsSelector(connection))
            using (var objectsAllSelector = new ObjectsAllSelectorLimit(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null)
                    return;
                // The lambda forwards each object to ObjectUpdater.UpdateAsync. GetResult blocks
                // until the whole pass finishes and rethrows its exception unwrapped rather than
                // as an AggregateException.
                Welletec.Pilot.Core.UpdateScripts.S20190524.UpdateAsync(o => objectUpdater.UpdateAsync(o), objectsAllSelector, metadata, objectsGuidsSelector).GetAwaiter().GetResult();
            }
        }
    }
}
