/*
 * Finds objects whose Context does not contain their own non-empty ParentId, then rewrites each of
 * them and its whole descendant subtree with LastChange set to -1. The candidates are collected
 * into a list, so the full scan finishes before any write. WithSubtree loads children one by one
 * through ObjectSelector.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20200204 : UpdateDatabaseScript
    {
        public override long Version { get { return 20200204; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var objectsAllSelector = new ObjectsAllSelectorLimit(connection))
            using (var selector = new ObjectSelector(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                var objectsToProcess = new List<DObject>();
                foreach (var obj in objectsAllSelector.Enumerate(CancellationToken.None))
                {
                    // Root-level objects, whose ParentId is Guid.Empty, are never candidates.
                    if (obj.ParentId != Guid.Empty && 
                            !obj.Context.Contains(obj.ParentId))
                        objectsToProcess.Add(obj);
                }
                if (!objectsToProcess.Any())
                    return;
                foreach (var obj in objectsToProcess)
                {
                    // A subtree reached from two candidates is written once for each of them. This
                    // happens, for example, when a descendant's own Context is also missing its
                    // parent.
                    foreach (var subtreeObject in WithSubtree(obj, selector))
                    {
                        subtreeObject.LastChange = -1;
                        updater.Update(subtreeObject);
                    }
                }
            }
        }

        /// <summary>
        /// A recursive lazy walk: it yields obj, then each child's subtree in Children order. Child
        /// ids with no stored object are skipped along with their descendants.
        /// </summary>
        private static IEnumerable<DObject> WithSubtree(DObject obj, ObjectSelector selector)
        {
            yield return obj;
            foreach (var child in obj.Children)
            {
                var childObj = selector.Select(child.ObjectId);
                if (childObj == null)
                    continue;
                foreach (var subtree in WithSubtree(childObj, selector))
                {
                    yield return subtree;
                }
            }
        }
    }
}
