/*
 * Migration step for version 20170620 that updates objects against the metadata type named Task.
 * It loads the metadata and stops if there is none or if no type has that name. Otherwise it runs
 * the core S20170620 UpdateAsync over all objects with that type and the arguments 1 and 0, then
 * saves the metadata.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20170620 : UpdateDatabaseScript
    {
        /// <summary>
        /// Compared with ==, so the match is exact and case-sensitive.
        /// </summary>
        public const string TASK = "Task";

        public override long Version => 20170620;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection))
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            using (var idsSelector = new ObjectsAllGuidsSelector(connection))
            using (var objectsSelector = new ObjectsAllSelectorLimit(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null)
                    return;

                var taskType = metadata.Types.FirstOrDefault(t => t.Name == TASK);
                if (taskType == null)
                    return;

                // The metadata is saved only after this pass finishes; if it throws, the metadata
                // is left unsaved.
                Welletec.Pilot.Core.UpdateScripts.S20170620.UpdateAsync(objectUpdater.UpdateAsync, objectsSelector, idsSelector, taskType, 1, 0).GetAwaiter().GetResult();

                // taskType belongs to this same metadata instance, so any change the core makes to
                // it is persisted here.
                metadataUpdater.Update(metadata);
            }
        }

        private enum TaskKind
        {
            Task,
            Agreement,
            Acquaintance
        }
    }
}
