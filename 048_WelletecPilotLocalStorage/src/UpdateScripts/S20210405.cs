/*
 * Loads the stored metadata and passes it to this version's core migration, together with a
 * callback that saves metadata through MetadataUpdater. The call blocks on GetResult until the
 * core pass finishes.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal sealed class s20210405 : UpdateDatabaseScript
    {
        public override long Version { get; } = 20210405;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var updater = new MetadataUpdater(connection))
            using (var selector = new MetadataSelector(connection))
            {
                var metadata = selector.Select();
                Welletec.Pilot.Core.UpdateScripts.s20210405.UpdateAsync(metadata, m => updater.UpdateAsync(m)).GetAwaiter().GetResult();
            }
        }
    }
}
