/*
 * Renames legacy attribute keys on objects of the old project and task types to their new keys,
 * both in pending local changesets and in stored objects. Object ids are read first, and metadata
 * supplies a map from type id to type; without metadata nothing is done. IsUpdated performs at
 * most one rename per call, so callers loop until it returns false, and ReplaceAttribute moves the
 * value to its new key. Changesets are written after each altered change, and objects are written
 * once if any key moved.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From18To19
    {
        public const string UPDATE =
@"
PRAGMA user_version = 20150610;
";
        public static void PreUpdate(SQLiteConnection connection)
        {
            IEnumerable<Guid> guidsList;
            using (var selector = new ObjectsAllGuidsSelector(connection))
            {
                guidsList = selector.Select().ToList();
            }

            using (var selector = new MetadataSelector(connection))
            {
                var metadata = selector.Select();
                if (metadata == null)
                    return;

                // Lookup by type id used by IsUpdated; ToDictionary throws if two types share an
                // id.
                var types = metadata.Types.ToDictionary(x => x.Id, x => x);

                using (var localChangesetSelector = new LocalChangesetSelector(connection))
                using (var localChangesetUpdater = new LocalChangesetUpdater(connection))
                {
                    // ToList reads all changesets before any of them is written back.
                    foreach (var cs in localChangesetSelector.Select().ToList())
                    {
                        foreach (var change in cs.Changes)
                        {
                            bool newUpdated = false;
                            // Each call moves a single key, so the loop repeats until no old key
                            // remains; the body only records that something changed.
                            while (IsUpdated(types, change.New))
                                newUpdated = true;
                            bool oldUpdated = false;
                            // The old-side object gets the same treatment; a null side returns
                            // false at once.
                            while (IsUpdated(types, change.Old))
                                oldUpdated = true;

                            if (newUpdated || oldUpdated)
                            {
                                // Saves the whole changeset, including renames made on its other
                                // changes so far.
                                localChangesetUpdater.Update(cs);
                            }
                        }
                    }
                }

                using (var objectSelector = new ObjectSelector(connection))
                using (var updater = new ObjectUpdater(connection))
                {
                    foreach (Guid objectId in guidsList)
                    {
                        var obj = objectSelector.Select(objectId);
                        bool updated = false;
                        // Same repeat-until-false pattern as for changesets, applied to the stored
                        // object.
                        while (IsUpdated(types, obj))
                            updated = true;
                        if (updated)
                        {
                            updater.Update(obj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the first matching rename for the object's type and reports whether one
        /// happened; a null object, a null map or an unknown type id gives false. Each rename
        /// removes one checked old key, and no new key is checked as an old key for the same type,
        /// so the calling loops end.
        /// </summary>
        private static bool IsUpdated(Dictionary<int, MType> types, DObject obj)
        {
            if (obj == null)
                return false;

            if (types == null)
                return false;

            MType type;

            if (!types.TryGetValue(obj.TypeId, out type))
                return false;

            // Project file and folder types move Title to their own replacement key.
            if (type.Name == OldSystemTypes.PROJECT_FILE || type.Name == OldSystemTypes.PROJECT_FOLDER)
            {
                if (ReplaceAttribute(obj, OldSystemAttributes.PROJECT_ITEM_NAME, "Title 4C281306-E329-423A-AF45-7B39EC30273F"))
                    return true;
            }

            // Task types move Title to a different key, and any key already carrying the project
            // replacement name is moved to that task key too.
            if (type.Name == OldSystemTypes.TASK ||
                type.Name == OldSystemTypes.TASK_CHAT ||
                type.Name == OldSystemTypes.TASK_CHAT_MESSAGE ||
                type.Name == OldSystemTypes.TASK_FOLDER ||
                type.Name == OldSystemTypes.TASK_STAGE ||
                type.Name == OldSystemTypes.TASK_WORKFLOW)
            {
                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_TITLE, "Title 578C65E3-A95E-44A5-942A-D3FA04956B82"))
                    return true;
                if (ReplaceAttribute(obj, "Title 4C281306-E329-423A-AF45-7B39EC30273F", "Title 578C65E3-A95E-44A5-942A-D3FA04956B82"))
                    return true;
            }

            // All project and task types share the remaining renames, checked in this order, one
            // per call.
            if (type.Name == OldSystemTypes.PROJECT_FILE ||
                type.Name == OldSystemTypes.PROJECT_FOLDER ||
                type.Name == OldSystemTypes.TASK ||
                type.Name == OldSystemTypes.TASK_CHAT ||
                type.Name == OldSystemTypes.TASK_CHAT_MESSAGE ||
                type.Name == OldSystemTypes.TASK_FOLDER ||
                type.Name == OldSystemTypes.TASK_STAGE ||
                type.Name == OldSystemTypes.TASK_WORKFLOW)
            {
                if (ReplaceAttribute(obj, OldSystemAttributes.IS_HIDDEN, "IsHidden FDF5475C-93FA-41F3-8243-F1810854DEBD"))
                    return true;

                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_EXECUTOR_POSITION, "Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"))
                    return true;
                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_EXECUTOR_ROLE, "ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B"))
                    return true;
                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_STATE, "TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"))
                    return true;
                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_DEADLINE_DATE, "TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05"))
                    return true;
                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_WITH_VALIDATION_PHASE, "TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264"))
                    return true;
                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_INITIATOR_POSITION, "Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7"))
                    return true;

                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_DESCRIPTION, "Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25"))
                    return true;

                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_STAGE_ORDER, "Order F06F94A0-2C3B-4C0C-B900-4AE422F2FAC7"))
                    return true;

                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_DATE_OF_ASSIGNMENT, "DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD"))
                    return true;

                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_MESSAGE_TEXT_ATTRIBUTE_NAME, "Task_message_text 05DD1EC5-6BC6-4901-B008-B1B648EC6ACD"))
                    return true;

                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_AGREEMENT, "TaskAgreement B4B97159-8CED-48F8-BED2-521E632F7A21"))
                    return true;
                if (ReplaceAttribute(obj, OldSystemAttributes.TASK_BY_COPY_TO, "TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7"))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Moves the value from oldName to newName and returns true; if oldName is absent nothing
        /// changes. An existing value under newName is overwritten.
        /// </summary>
        private static bool ReplaceAttribute(DObject obj, string oldName, string newName)
        {
            DValue tmp;
            if (!obj.Attributes.TryGetValue(oldName, out tmp))
                return false;

            obj.Attributes.Remove(oldName);
            obj.Attributes[newName] = tmp;
            return true;
        }

        /// <summary>
        /// Legacy attribute keys; PROJECT_ITEM_NAME and TASK_TITLE are both Title, and only the
        /// object's type decides which rename applies.
        /// </summary>
        private static class OldSystemAttributes
        {
            public const string IS_HIDDEN = "IsHidden";
            public const string PROJECT_ITEM_NAME = "Title";
            public const string TASK_EXECUTOR_POSITION = "Executor";
            public const string TASK_EXECUTOR_ROLE = "ExecutorRole";
            public const string TASK_STATE = "TaskState";
            public const string TASK_DEADLINE_DATE = "TaskDeadlineDate";
            public const string TASK_WITH_VALIDATION_PHASE = "TaskWithValidationPhase";
            public const string TASK_INITIATOR_POSITION = "Initiator";

            public const string TASK_TITLE = "Title";
            public const string TASK_DESCRIPTION = "Description";
            public const string TASK_STAGE_ORDER = "Order";
            public const string TASK_DATE_OF_ASSIGNMENT = "DateOfAssignment";
            public const string TASK_MESSAGE_TEXT_ATTRIBUTE_NAME = "Task_message_text";
            public const string TASK_AGREEMENT = "TaskAgreement";
            public const string TASK_BY_COPY_TO = "TaskByCopyTo";
        }

        /// <summary>
        /// Legacy type names compared with MType.Name; PROJECT_FILE is the plain File type.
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
    }
}
