/*
 * Supplies a script that drops a set of indx_ tables, and a pre-update that stamps a version flag
 * on every task object. The flag goes on objects whose metadata type is named Task, both in local
 * changesets and in stored objects. The flag is 1 when the object's stored parent is also a Task
 * and 0 otherwise, including when the parent is missing. One ObjectSelector is shared by both
 * passes to look up parents.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20150929 : UpdateDatabaseScript
    {
        #region SQL
        /// <summary>
        /// Every statement uses IF EXISTS, so tables already gone do not make the script fail.
        /// </summary>
        protected override string Script
        {
            get
            {
                return @"
DROP TABLE IF EXISTS [indx_objects_deleted_initiator_person];
DROP TABLE IF EXISTS [indx_objects_deleted_initiator_position];
DROP TABLE IF EXISTS [indx_objects_deleted_datetime];
DROP TABLE IF EXISTS [indx_objects_deleted];
DROP TABLE IF EXISTS [indx_objects_deleted_all];
DROP TABLE IF EXISTS [indx_full_text_search];
DROP TABLE IF EXISTS [indx_objects_context];
DROP TABLE IF EXISTS [indx_project_items];
DROP TABLE IF EXISTS [indx_types];
DROP TABLE IF EXISTS [indx_tasks_by_position];
DROP TABLE IF EXISTS [indx_tasks_by_initiator];
DROP TABLE IF EXISTS [indx_tasks_by_state];
DROP TABLE IF EXISTS [indx_tasks_by_deadline];
DROP TABLE IF EXISTS [indx_tasks_by_copy];";
            }
        }
        #endregion

        /// <summary>
        /// Matched exactly against MType.Name to find the task type.
        /// </summary>
        public const string TASK = "Task";
        /// <summary>
        /// Attribute key that receives the 0 or 1 flag.
        /// </summary>
        private const string TaskIsVersionAttribute = "TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD";

        public override long Version
        {
            get { return 20150929; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            SetIsVersionToTasks(connection);
        }

        #region IsVersion
        /// <summary>
        /// Returns without changes when there is no metadata or no type named Task; with several
        /// such types, only the first is used.
        /// </summary>
        private static void SetIsVersionToTasks(SQLiteConnection connection)
        {
            IEnumerable<MType> types;
            using (var selector = new MetadataSelector(connection))
            {
                var meta = selector.Select();
                if (meta == null)
                    return;
                types = meta.Types;
            }
            var type = types.FirstOrDefault(t => t.Name == TASK);
            if (type == null)
                return;

            using (var objectSelector = new ObjectSelector(connection))
            {
                using (var localChangesetSelector = new LocalChangesetSelector(connection))
                using (var localChangesetUpdater = new LocalChangesetUpdater(connection))
                {
                    var changesets = localChangesetSelector.Select().ToList();
                    foreach (var changeset in changesets)
                    {
                        foreach (var change in changeset.Changes)
                        {
                            // Both sides are evaluated before the test, and the changeset is saved
                            // once per change whose New or Old is a task.
                            var newObjUpdated = IsUpdated(change.New, type, objectSelector);
                            var oldObjUpdated = IsUpdated(change.Old, type,objectSelector);
                            if (newObjUpdated || oldObjUpdated)
                                localChangesetUpdater.Update(changeset);
                        }
                    }
                }

                using (var objectsAllSelector = new ObjectsAllSelectorLimit(connection))
                using (var objectsAllGuidSelector = new ObjectsAllGuidsSelector(connection))
                using (var objectUpdater = new ObjectUpdater(connection))
                {
                    // Objects come from EnumerateToUpdate, which is given the guid selector, no
                    // cancellation and 10000 as its last argument.
                    foreach (var obj in objectsAllSelector.EnumerateToUpdate(objectsAllGuidSelector, CancellationToken.None, 10000))
                    {                        
                        // IsUpdated returns true for every task, so each task object is saved,
                        // including those whose flag was already correct.
                        if (IsUpdated(obj, type, objectSelector))
                            objectUpdater.Update(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only for a null or non-task object. For example, a task under another task
        /// gets Convert.ToInt32(true) = 1, and a task under a folder or with no stored parent gets
        /// 0.
        /// </summary>
        private static bool IsUpdated(DObject obj, MType type, ObjectSelector objectSelector)
        {
            if (obj == null)
                return false;
            if (obj.TypeId != type.Id)
                return false;
            var parent = objectSelector.Select(obj.ParentId);
            if (parent == null)
            {
                obj.Attributes[TaskIsVersionAttribute] = Convert.ToInt32(false);
                return true;
            }
            if (parent.TypeId == type.Id)
                obj.Attributes[TaskIsVersionAttribute] = Convert.ToInt32(true);
            else
                obj.Attributes[TaskIsVersionAttribute] = Convert.ToInt32(false);
            return true;
        }
        #endregion
    }
}
