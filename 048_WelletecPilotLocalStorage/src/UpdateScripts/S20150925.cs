/*
 * Fills the DateOfCompletion attribute of Task objects, first in every snapshot held in local
 * changesets and then in stored objects. The type named Task is looked up in the stored metadata,
 * and nothing changes when there is no metadata or no such type. Changes from all changesets are
 * collected so that the object pass can find child snapshots that exist only in changesets.
 * IsUpdated sets the date in place, and its result decides whether the changeset or object is
 * written back.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20150925 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20150925; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            SetDateOfCompletionToTasks(connection);
        }

        private static void SetDateOfCompletionToTasks(SQLiteConnection connection)
        {
            List<MType> types;
            using (var selector = new MetadataSelector(connection))
            {
                var d = selector.Select();
                if (d == null)
                    return;

                types = d.Types;
            }
            var task = types.FirstOrDefault(t => t.Name == "Task");
            if (task == null)
                return;

            using (var objectSelector = new ObjectSelector(connection))
            {
                var allChanges = new List<DChange>();

                using (var selectChangesets = new LocalChangesetSelector(connection))
                using (var changesetUpdater = new LocalChangesetUpdater(connection))
                {
                    // Changesets are listed into memory first, and a changeset is written once for
                    // each of its changes whose Old or New snapshot was updated.
                    foreach (var cs in selectChangesets.Select().ToList())
                    {
                        allChanges.AddRange(cs.Changes);
                        foreach (var chd in cs.Changes)
                        {
                            var newChanged = IsUpdated(chd.New, task, objectSelector, cs.Changes);
                            var oldChanged = IsUpdated(chd.Old, task, objectSelector, cs.Changes);
                            if (newChanged || oldChanged)
                                changesetUpdater.Update(cs);
                        }
                    }
                }
                using (var selectObjects = new ObjectsAllSelectorLimit(connection))
                using (var getIds = new ObjectsAllGuidsSelector(connection))
                using (var updater = new ObjectUpdater(connection))
                {
                    foreach (var obj in selectObjects.EnumerateToUpdate(getIds))
                    {
                        if (IsUpdated(obj, task, objectSelector, allChanges))
                            updater.Update(obj);
                    }
                }
            }
        }

        /// <summary>
        /// An object qualifies when it has the given type, a TaskIsVersion attribute equal to 0
        /// (false), and either a TaskState of 5 or no TaskState at all. The date is the earliest
        /// Created among children in OldChildren.Tasks whose TaskState is 4 or 5; for example,
        /// children created at ticks 300 and 100, both in state 4, give 100. When no child
        /// qualifies, obj is left unchanged.
        /// </summary>
        private static bool IsUpdated(DObject obj, MType type, ObjectSelector objectSelector, List<DChange> changes)
        {
            if (obj == null)
                return false;
            if (obj.TypeId != type.Id)
                return false;
            DValue isVersion;
            var succ = obj.Attributes.TryGetValue("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", out isVersion);
            if (!succ || isVersion.IntValue != Convert.ToInt32(false))
                return false;
            DValue state;
            succ = obj.Attributes.TryGetValue("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", out state);
            if (succ && state.IntValue != 5)
                return false;

            DateTime? date = null;
            foreach (var tId in obj.OldChildren.Tasks)
            {
                // A child that is not in the object table falls back to the first change snapshot
                // whose parent is obj.
                var v = objectSelector.Select(tId) ?? GetVersionFromChangeset(obj, changes);
                DValue value;
                if (v != null && v.Attributes.TryGetValue("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", out value) &&
                    (value.IntValue == 4 || value.IntValue == 5) &&
                    (date == null || date.Value.Ticks > v.Created.Ticks))
                {
                    date = v.Created;
                }
            }

            if (date == null)
                return false;
            obj.Attributes["DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082"] = date;
            return true;
        }

        /// <summary>
        /// Checks each change in order and returns its New snapshot if obj is its parent, otherwise
        /// its Old snapshot if obj is that one's parent. Returns null when changes is null or
        /// nothing matches.
        /// </summary>
        private static DObject GetVersionFromChangeset(DObject obj, IEnumerable<DChange> changes)
        {
            if (changes == null)
                return null;

            foreach (var c in changes)
            {
                if (c.New != null && c.New.ParentId == obj.Id)
                    return c.New;
                if (c.Old != null && c.Old.ParentId == obj.Id)
                    return c.Old;
            }
            return null;
        }
    }
}
