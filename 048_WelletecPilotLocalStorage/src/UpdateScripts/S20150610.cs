/*
 * Renames attribute keys on objects whose metadata type carries one of a fixed set of type names.
 * PreUpdate reads every object id and the metadata, then builds an Id-to-type lookup. It passes
 * both sides of each local change, and then each stored object, through IsUpdated. IsUpdated edits
 * the object's Attributes dictionary in place through ReplaceAttribute and reports whether any key
 * matched, which decides whether the changeset or object is saved. If no metadata is stored,
 * nothing is changed.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20150610 : UpdateDatabaseScript
    {
        /// <summary>
        /// Compared with MType.Name by case-sensitive string equality, so a type whose name differs
        /// only in case is left alone.
        /// </summary>
        private static class OldSystemTypes
        {
            public const string PROJECT_FOLDER = "Project_folder";
            public const string PROJECT_FILE = "File";
            public const string TASK = "Task";
            public const string TASK_STAGE = "Task_Stage";
            public const string TASK_WORKFLOW = "Task_Workflow";
            public const string TASK_FOLDER = "Task_Folder";
            public const string TASK_CHAT = "Chat_type";
            public const string TASK_CHAT_MESSAGE = "Chat_message_type";
        }


        public override long Version
        {
            get { return 20150610; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            IEnumerable<Guid> ids;
            using (var objectAllGuidSelector = new ObjectsAllGuidsSelector(connection))
            {
                ids = objectAllGuidSelector.SelectAsync().GetAwaiter().GetResult().ToList();
            }

            using (var metadataSelector = new MetadataSelector(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null)
                    return;

                // ToDictionary throws if two metadata types share an Id.
                var types = metadata.Types.ToDictionary(x => x.Id, x => x);

                using (var localChangesetSelector = new LocalChangesetSelector(connection))
                using (var localChangesetUpdater = new LocalChangesetUpdater(connection))
                {
                    var changesets = localChangesetSelector.Select().ToList();
                    foreach (var changeset in changesets)
                    {
                        foreach (var change in changeset.Changes)
                        {
                            // Both results are computed before the test, so Old is renamed even
                            // when New already was. The changeset is saved once for each change
                            // that touched something, so it may be written several times.
                            var newObjUpdated = IsUpdated(types, change.New);
                            var oldObjUpdated = IsUpdated(types, change.Old);
                            if (newObjUpdated || oldObjUpdated)
                                localChangesetUpdater.Update(changeset);
                        }
                    }
                }

                using (var objectSelector = new ObjectSelector(connection))
                using (var objectUpdater = new ObjectUpdater(connection))
                {
                    foreach (var id in ids)
                    {
                        // A missing object comes back as null, which IsUpdated turns into false,
                        // so no update is attempted.
                        var obj = objectSelector.Select(id);
                        if (IsUpdated(types, obj))
                            objectUpdater.Update(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without touching anything for a null object, null lookup or unknown type
        /// id. The three name blocks are checked independently, so a type that appears in two
        /// blocks gets both sets of renames.
        /// </summary>
        private static bool IsUpdated(Dictionary<int, MType> types, DObject obj)
        {
            if (obj == null)
                return false;
            if (types == null)
                return false;
            MType mtype;
            if (!types.TryGetValue(obj.TypeId, out mtype))
                return false;

            var updated = false;
            // For project folders and files, the GUID-suffixed Title key moves to "$Title".
            if (mtype.Name == OldSystemTypes.PROJECT_FOLDER
                || mtype.Name == OldSystemTypes.PROJECT_FILE)
            {
                if (ReplaceAttribute(obj,
                    "Title 4C281306-E329-423A-AF45-7B39EC30273F",
                    "$Title"
                ))
                    updated = true;
            }
            if (mtype.Name == OldSystemTypes.TASK
                || mtype.Name == OldSystemTypes.TASK_CHAT
                || mtype.Name == OldSystemTypes.TASK_CHAT_MESSAGE
                || mtype.Name == OldSystemTypes.TASK_FOLDER
                || mtype.Name == OldSystemTypes.TASK_STAGE
                || mtype.Name == OldSystemTypes.TASK_WORKFLOW
                )
            {
                // When both names are equal, the value stays under the same key but the call still
                // returns true, so any task carrying this key is marked updated and saved.
                if (ReplaceAttribute(obj,
                    "Title 578C65E3-A95E-44A5-942A-D3FA04956B82", 
                    "Title 578C65E3-A95E-44A5-942A-D3FA04956B82"))
                    updated = true;
                // Runs after the call above, so when a task holds both "$Title" and the suffixed
                // key, it ends with the "$Title" value under the suffixed key and no "$Title"
                // entry.
                if (ReplaceAttribute(obj, 
                    "$Title", 
                    "Title 578C65E3-A95E-44A5-942A-D3FA04956B82"))
                    updated = true;
            }

            // Covers all eight names; every call here keeps its key except TaskByCopyTo, which
            // gains a GUID suffix.
            if (mtype.Name == OldSystemTypes.PROJECT_FILE
                || mtype.Name == OldSystemTypes.PROJECT_FOLDER
                || mtype.Name == OldSystemTypes.TASK
                || mtype.Name == OldSystemTypes.TASK_CHAT
                || mtype.Name == OldSystemTypes.TASK_CHAT_MESSAGE
                || mtype.Name == OldSystemTypes.TASK_FOLDER
                || mtype.Name == OldSystemTypes.TASK_STAGE
                || mtype.Name == OldSystemTypes.TASK_WORKFLOW
                )
            {
                if (ReplaceAttribute(obj,
                    "IsHidden FDF5475C-93FA-41F3-8243-F1810854DEBD",
                    "IsHidden FDF5475C-93FA-41F3-8243-F1810854DEBD"))
                    updated = true;
                if (ReplaceAttribute(obj,
                    "Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3",
                    "Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"))
                    updated = true;
                if (ReplaceAttribute(obj,
                    "ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B",
                    "ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B"))
                    updated = true;
                if (ReplaceAttribute(obj,
                    "TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22",
                    "TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"))
                    updated = true;
                if (ReplaceAttribute(obj,
                    "TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05",
                    "TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05"))
                    updated = true;
                if (ReplaceAttribute(obj,
                    "TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264",
                    "TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264"))
                    updated = true;
                if (ReplaceAttribute(obj,
                    "Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7",
                    "Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7"))
                    updated = true;
                if (ReplaceAttribute(obj,
                    "Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25",
                    "Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25"))
                    updated = true;
                if (ReplaceAttribute(obj,
                    "Order F06F94A0-2C3B-4C0C-B900-4AE422F2FAC7",
                    "Order F06F94A0-2C3B-4C0C-B900-4AE422F2FAC7"))
                    updated = true;
                if (ReplaceAttribute(obj,
                     "DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD",
                    "DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD"))
                    updated = true;
                if (ReplaceAttribute(obj,
                     "Task_message_text 05DD1EC5-6BC6-4901-B008-B1B648EC6ACD",
                    "Task_message_text 05DD1EC5-6BC6-4901-B008-B1B648EC6ACD"))
                    updated = true;
                if (ReplaceAttribute(obj,
                     "TaskAgreement B4B97159-8CED-48F8-BED2-521E632F7A21",
                    "TaskAgreement B4B97159-8CED-48F8-BED2-521E632F7A21"))
                    updated = true;
                if (ReplaceAttribute(obj,
                     "TaskByCopyTo",
                    "TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7"))
                    updated = true;
            }

            return updated;
        }

        /// <summary>
        /// Returns false and leaves the object unchanged when oldName is absent. Otherwise it moves
        /// the value and overwrites anything already stored under newName.
        /// </summary>
        private static bool ReplaceAttribute(DObject obj, string oldName, string newName)
        {
            DValue value;
            if (!obj.Attributes.TryGetValue(oldName, out value))
                return false;

            obj.Attributes.Remove(oldName);
            obj.Attributes[newName] = value;
            return true;
        }
    }
}
