/*
 * Moves child lists from the OldChildren form to Children entries that carry each child's TypeId,
 * in both local changesets and stored objects, and then empties OldChildren. For each change,
 * children present only in the New snapshot are appended to New.Children and children present only
 * in Old are appended to Old.Children. Each child's type comes from the stored child or, failing
 * that, from the first New snapshot with that id in any changeset. Every changeset is written
 * back. Each stored object then gets a Children entry for every OldChildren id that is found, and
 * gets LastChange -1 when any id is missing.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20151208 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20151208; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var allObjectsSelector = new ObjectsAllGuidsSelector(connection))
            using (var objectSelector = new ObjectSelector(connection))
            using (var objectsUpdater = new ObjectUpdater(connection))
            using (var selectChangesets = new LocalChangesetSelector(connection))
            using (var changesetUpdater = new LocalChangesetUpdater(connection))
            {
                var allChangesets = selectChangesets.Select().ToList();
                foreach (var cs in allChangesets)
                {
                    foreach (var chd in cs.Changes)
                    {
                        // An absent Old snapshot is treated as having no children, so every child
                        // of New counts as added.
                        var old = chd.Old == null ? new Guid[0] : chd.Old.OldChildren.All().ToArray();
                        var newa = chd.New.OldChildren.All().ToArray();
                        // When both snapshots hold the same set of children, nothing is added to
                        // Children; only the difference is ever recorded here.
                        if (!old.SequenceEqualIgnoreOrder(newa))
                        {                            
                            foreach (var add in newa.Except(old))
                            {
                                // First throws if the child is neither stored nor the New snapshot
                                // of any change.
                                var child = objectSelector.Select(add) ?? allChangesets.SelectMany(ch => ch.Changes.Select(c => c.New)).First(o => o.Id == add);
                                chd.New.Children.Add(new DChild { ObjectId = add, TypeId = child.TypeId});                                
                            }
                            foreach (var delete in old.Except(newa))
                            {
                                var child = objectSelector.Select(delete) ?? allChangesets.SelectMany(ch => ch.Changes.Select(c => c.New)).First(o => o.Id == delete);
                                chd.Old.Children.Add(new DChild { ObjectId = delete, TypeId = child.TypeId});
                            }
                        }
                        // OldChildren is cleared whether or not the lists differed.
                        chd.Old?.OldChildren.Clear();
                        chd.New.OldChildren.Clear();
                    }
                    changesetUpdater.Update(cs);
                }
                var ids = allObjectsSelector.SelectAsync().GetAwaiter().GetResult().ToList();
                foreach (var id in ids)
                {
                    var obj = objectSelector.Select(id);
                    // Set when at least one child id has no stored object; such a child gets no
                    // Children entry.
                    bool hasAllChildren = false;
                    foreach (var child in obj.OldChildren.All())
                    {
                        var ch = objectSelector.Select(child);
                        if (ch == null)
                        {
                            hasAllChildren = true;
                            continue;
                        }
                        obj.Children.Add(new DChild { ObjectId = child, TypeId = ch.TypeId });
                    }
                    if (hasAllChildren)
                        obj.LastChange = -1;
                    obj.OldChildren.Clear();
                    objectsUpdater.Update(obj);
                }
            }
        }
    }
}
