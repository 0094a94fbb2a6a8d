/*
 * Migration to version 20150610 that renames attribute keys inside stored objects, choosing the
 * renames by the name of each object's type. It first collects every object id, then reads the
 * metadata and maps type ids to types. Each object is then loaded by id and its keys are moved
 * with ReplaceAttribute. The object is saved through the old-style updater only when at least one
 * key matched. Reads go through a pool made from the one connection, while writes go to the
 * connection itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150610 : DatabaseUpdateScript
    {
        /// <summary>
        /// Type names compared with MType.Name to pick the rename groups for an object. The project
        /// set and the task set are disjoint, and the third group is their union.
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

        public override int PragmaToVersion
        {
            get { return 20150610; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            IEnumerable<Guid> ids;
            // All ids are read up front, and this selector is disposed before any object is
            // rewritten.
            using (var objectAllGuidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            {
                ids = await objectAllGuidsSelector.SelectAsync();
            }

            using (var metadataSelector = new MetadataSelector(connectionPool))
            {
                var metadata = await metadataSelector.SelectAsync();
                
                // Without metadata no object's type can be resolved, so the script stops before
                // touching any object.
                if (metadata == null)
                    throw new Exception("Failed to read metadata.");

                // Keyed by type id for the per-object lookup. ToDictionary throws if two types
                // share an id.
                var types = metadata.Types.ToDictionary(x => x.Id, x => x);
                using (var objectSelector = new ObjectSelectorOld(connectionPool))
                using (var objectUpdater = new ObjectUpdaterOld(connection))
                {
                    foreach (var id in ids)
                    {
                        // Objects are processed one at a time: each is loaded and, if changed,
                        // saved before the next id is read.
                        var obj = await objectSelector.SelectAsync(id);
                        MType type;
                        // An object whose type id is missing from the metadata is left as it is
                        // and not saved.
                        if (types.TryGetValue(obj.TypeId, out type))
                        {
                            // Set by any successful rename below; it decides whether the object is
                            // written back.
                            var touched = false;
                            // Project types move their title key from the suffixed form to
                            // "$Title". The task group below does the opposite move, and since the
                            // two sets share no name, an object goes through at most one of them.
                            if (type.Name == OldSystemTypes.PROJECT_FILE || type.Name == OldSystemTypes.PROJECT_FOLDER)
                            {
                                // Project_Folder and File: Title 4C281306-E329-423A-AF45-7B39EC30273F -> $Title
                                if (ReplaceAttribute(obj, "Title 4C281306-E329-423A-AF45-7B39EC30273F", "$Title"))
                                {
                                    touched = true;
                                }
                            }

                            if (type.Name == OldSystemTypes.TASK || type.Name == OldSystemTypes.TASK_CHAT || type.Name == OldSystemTypes.TASK_CHAT_MESSAGE ||
                                type.Name == OldSystemTypes.TASK_FOLDER || type.Name == OldSystemTypes.TASK_STAGE || type.Name == OldSystemTypes.TASK_WORKFLOW)
                            {
                                // Old and new names are equal here, so the value stays under the
                                // same key and a match only sets touched. The next call then moves
                                // "$Title" onto this key. If both keys existed, the "$Title" value
                                // wins: {"$Title":"A", suffixed title:"B"} ends as {suffixed
                                // title:"A"}.
                                if (ReplaceAttribute(obj, "Title 578C65E3-A95E-44A5-942A-D3FA04956B82", "Title 578C65E3-A95E-44A5-942A-D3FA04956B82"))
                                {
                                    touched = true;
                                }

                                // $Title -> Title 578C65E3-A95E-44A5-942A-D3FA04956B82
                                if (ReplaceAttribute(obj, "$Title", "Title 578C65E3-A95E-44A5-942A-D3FA04956B82"))
                                {
                                    touched = true;
                                }
                            }

                            // Applies to every task and project type. Every key in this group
                            // except TaskByCopyTo is renamed to itself, so it only marks the
                            // object for saving when present.
                            if (type.Name == OldSystemTypes.TASK || type.Name == OldSystemTypes.TASK_CHAT || type.Name == OldSystemTypes.TASK_CHAT_MESSAGE ||
                                type.Name == OldSystemTypes.TASK_FOLDER || type.Name == OldSystemTypes.TASK_STAGE || type.Name == OldSystemTypes.TASK_WORKFLOW || 
                                type.Name == OldSystemTypes.PROJECT_FOLDER || type.Name == OldSystemTypes.PROJECT_FILE)
                            {
                                if (ReplaceAttribute(obj, "IsHidden FDF5475C-93FA-41F3-8243-F1810854DEBD", "IsHidden FDF5475C-93FA-41F3-8243-F1810854DEBD"))
                                {
                                    touched = true;
                                }
                                if (ReplaceAttribute(obj, "Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3", "Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"))
                                {
                                    touched = true;
                                }
                                if (ReplaceAttribute(obj, "ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B", "ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B"))
                                {
                                    touched = true;
                                }
                                if (ReplaceAttribute(obj, "TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", "TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"))
                                {
                                    touched = true;
                                }
                                if (ReplaceAttribute(obj, "TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05", "TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05"))
                                {
                                    touched = true;
                                }
                                if (ReplaceAttribute(obj, "TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264", "TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264"))
                                {
                                    touched = true;
                                }
                                if (ReplaceAttribute(obj, "Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7", "Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7"))
                                {
                                    touched = true;
                                }
                                if (ReplaceAttribute(obj, "Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25", "Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25"))
                                {
                                    touched = true;
                                }
                                if (ReplaceAttribute(obj, "Order F06F94A0-2C3B-4C0C-B900-4AE422F2FAC7", "Order F06F94A0-2C3B-4C0C-B900-4AE422F2FAC7"))
                                {
                                    touched = true;
                                }
                                if (ReplaceAttribute(obj, "DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD", "DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD"))
                                {
                                    touched = true;
                                }
                                if (ReplaceAttribute(obj, "Task_message_text 05DD1EC5-6BC6-4901-B008-B1B648EC6ACD", "Task_message_text 05DD1EC5-6BC6-4901-B008-B1B648EC6ACD"))
                                {
                                    touched = true;
                                }
                                if (ReplaceAttribute(obj, "TaskAgreement B4B97159-8CED-48F8-BED2-521E632F7A21", "TaskAgreement B4B97159-8CED-48F8-BED2-521E632F7A21"))
                                {
                                    touched = true;
                                }
                                // The one real rename in this group: a value stored under the bare
                                // "TaskByCopyTo" key moves to the suffixed name.
                                if (ReplaceAttribute(obj, "TaskByCopyTo", "TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7"))
                                {
                                    touched = true;
                                }
                            }

                            

                            // Objects holding none of the listed keys are not rewritten, including
                            // when S20150731 or S20150828 run this method again.
                            if (touched)
                            {
                                await objectUpdater.UpdateAsync(obj);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the value stored under oldName to newName and reports whether oldName was present;
        /// an object without oldName is left unchanged.
        /// </summary>
        private static bool ReplaceAttribute(DObject obj, string oldName, string newName)
        {
            DValue val;
            if (obj.Attributes.TryGetValue(oldName, out val))
            {
                // Removing first and then assigning through the indexer makes the move work when
                // both names are equal. It also overwrites any value already stored under newName.
                obj.Attributes.Remove(oldName);
                obj.Attributes[newName] = val;
                return true;
            }

            return false;
        }
    }
}
