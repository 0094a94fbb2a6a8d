/*
 * Migrates to version 20220315 by setting LastChange to -1 on every object that has an annotation
 * file in its current file snapshot or in any previous snapshot. Only objects whose type is marked
 * HasFiles in the stored metadata are examined. Without stored metadata the migration changes
 * nothing.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20220315 : UpdateDatabaseScript
    {
        public override long Version => 20220315;


        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection))
            {
                var metadata = selector.Select();
                // With no metadata row, there is no way to know which types carry files, so the
                // migration returns early.
                if (metadata == null)
                    return;

                // Collects the ids of types that have files, so each object needs only a single
                // set lookup.
                var mTypesWithFiles = new HashSet<int>();
                foreach (var type in metadata.Types)
                {
                    if (type.HasFiles)
                    {
                        mTypesWithFiles.Add(type.Id);
                    }
                }

                using (var allSelectorLimit = new ObjectsAllSelectorLimit(connection))
                using (var objectUpdater = new ObjectUpdater(connection))
                using (var allGuidsSelector = new ObjectsAllGuidsSelector(connection))
                {
                    foreach (var obj in allSelectorLimit.EnumerateToUpdate(allGuidsSelector, CancellationToken.None))
                    {
                        // Objects of types without files are skipped before their snapshots are
                        // inspected.
                        if (!mTypesWithFiles.Contains(obj.TypeId))
                            continue;

                        // A single annotation file in the current snapshot or in any previous
                        // snapshot is enough to mark the object.
                        if (obj.ActualFileSnapshot.Files.Any(x => FileExtensionHelper.IsAnnotationFile(x.Name)) ||
                            obj.PreviousFileSnapshots.Any(fs => fs.Files.Any(x => FileExtensionHelper.IsAnnotationFile(x.Name))))
                        {
                            obj.LastChange = -1;
                            objectUpdater.Update(obj);
                        }
                    }
                }
            }
        }
    }
}
