/*
 * Renames attribute keys on stored objects of the legacy project and task types, bringing the
 * database to version 20150610. UpdateMainAsync first reads every object id, then loads the
 * metadata once and maps type ids to types. For each id it loads the object, applies a fixed
 * series of ReplaceAttribute calls chosen by the type name, and writes the object back only if at
 * least one call found its old key. Objects whose type id is missing from the metadata are left
 * untouched, and the type names compared against are the nested OldSystemTypes constants.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150610 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get
            {
                return 20150610;
            }
        }

        public override async System.Threading.Tasks.Task UpdateMainAsync(SQLiteConnection connection)
        {
            // Selectors read through a pool view of the connection, while ObjectUpdaterOld below
            // takes the raw connection.
            var connectionPool = connection.AsConnectionPool();
            IEnumerable<Guid> ids;

            // The id list is read and its selector disposed before the per-object loop starts.
            using (var objectAllGuidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            {
                ids = await objectAllGuidsSelector.SelectAsync();
            }

            using (var metadataSelector = new MetadataSelector(connectionPool))
            {
                var metadata = await metadataSelector.SelectAsync();
                // A null result aborts the whole script with an exception instead of skipping
                // objects.
                if (metadata == null) throw new Exception("Failed to read metadata.");

                // Dictionary keyed by type id for the lookup in the loop; ToDictionary throws if
                // two types share an id.
                var types = metadata.Types.ToDictionary(x => x.Id, x => x);

                using (var objectSelector = new ObjectSelectorOld(connectionPool))
                using (var objectUpdater = new ObjectUpdaterOld(connection))
                    foreach (var id in ids)
                    {
                        var obj = await objectSelector.SelectAsync(id);
                        MType type;

                        // An object whose TypeId has no entry in the metadata keeps its attributes
                        // and is not written.
                        if (!types.TryGetValue(obj.TypeId, out type))
                            continue;

                        // Set by any rename that found its old key; it gates the single write at
                        // the end of the loop body.
                        var updated = false;
                        {
                            // Project files and folders only get their GUID-suffixed Title key
                            // renamed to $Title.
                            if (type.Name == OldSystemTypes.PROJECT_FILE || type.Name == OldSystemTypes.PROJECT_FOLDER)
                                if (ReplaceAttribute(obj,
                                    "Title 4C281306-E329-423A-AF45-7B39EC30273F",
                                    "$Title"))
                                    updated = true;

                            // For the task-family types the Title key is first renamed onto
                            // itself, then any $Title value is moved onto that same key.
                            if (type.Name == OldSystemTypes.TASK ||
                                 type.Name == OldSystemTypes.TASK_CHAT ||
                                 type.Name == OldSystemTypes.TASK_CHAT_MESSAGE ||
                                 type.Name == OldSystemTypes.TASK_FOLDER ||
                                 type.Name == OldSystemTypes.TASK_STAGE ||
                                 type.Name == OldSystemTypes.TASK_WORKFLOW)
                            {
                                // Old and new names are equal here, so the value is removed and
                                // stored again under the same key; the call still returns true
                                // when the key exists, which marks the object for writing.
                                if (ReplaceAttribute(obj,
                                    "Title 578C65E3-A95E-44A5-942A-D3FA04956B82",
                                    "Title 578C65E3-A95E-44A5-942A-D3FA04956B82"))
                                    updated = true;

                                // Runs after the previous call, so an object holding both keys
                                // ends with the $Title value; e.g. Title=A and $Title=B ends as
                                // Title=B with $Title gone.
                                if (ReplaceAttribute(obj,
                                    "$Title",
                                    "Title 578C65E3-A95E-44A5-942A-D3FA04956B82"))
                                    updated = true;
                            }

                            // Covers both the project and the task types; every call in this block
                            // but the last keeps the same key, so its only effect is to mark
                            // objects that carry that key for writing.
                            if (type.Name == OldSystemTypes.PROJECT_FILE ||
                                type.Name == OldSystemTypes.PROJECT_FOLDER ||
                                type.Name == OldSystemTypes.TASK ||
                                 type.Name == OldSystemTypes.TASK_CHAT ||
                                 type.Name == OldSystemTypes.TASK_CHAT_MESSAGE ||
                                 type.Name == OldSystemTypes.TASK_FOLDER ||
                                 type.Name == OldSystemTypes.TASK_STAGE ||
                                 type.Name == OldSystemTypes.TASK_WORKFLOW)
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

                                // The one renaming in this block that changes the key: bare
                                // TaskByCopyTo gains its GUID suffix.
                                if (ReplaceAttribute(obj,
                                    "TaskByCopyTo",
                                    "TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7"))
                                    updated = true;
                            }
                        }

                        // Objects where no old key was found are not written at all.
                        if (updated)
                            await objectUpdater.UpdateAsync(obj);
                    }
            }
        }

        /// <summary>
        /// Moves one attribute value from oldName to newName and reports whether oldName was
        /// present; a missing key leaves the object unchanged and returns false. Any value already
        /// under newName is overwritten by the moved one.
        /// </summary>
        private static bool ReplaceAttribute(DObject obj, string oldName, string newName)
        {
            DValue value;
            if (!obj.Attributes.TryGetValue(oldName, out value)) 
                return false;
            // Removal comes before assignment so that when oldName equals newName the key ends up
            // present instead of deleted.
            obj.Attributes.Remove(oldName);
            obj.Attributes[newName] = value;
            return true;
        }

        /// <summary>
        /// Type names compared against MType.Name; PROJECT_FILE is the plain name File and the chat
        /// types end in _type.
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
