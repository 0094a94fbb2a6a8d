/*
 * Renames attributes stored on objects whose type is one of the eight names in OldSystemTypes.
 * Values kept under old plain names such as "IsHidden" or "Executor" move to new names that carry
 * a fixed suffix. All object ids are read first, then metadata types are mapped by Id so each
 * object's type name can be checked. Project file and folder titles move to one new title name,
 * and task-related titles to another, including titles that already carry the project-style name.
 * An object is saved only when at least one attribute moved.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Переименовывает системные аттрибуты
    /// </summary>
    static class From24To25
    {
        public const string UPDATE = @"
PRAGMA user_version = 20150610;
";

        /// <summary>
        /// Attribute names as stored on objects before this update; each is matched exactly against
        /// attribute keys.
        /// </summary>
        static class OldSystemAttributes
        {
            public const string IS_HIDDEN = "IsHidden"; // Скрытый объект
            public const string PROJECT_ITEM_NAME = "Title"; // Наименование объекта в проекте

            // Задача
            public const string TASK_EXECUTOR_POSITION = "Executor"; // Позиция исполнителя
            public const string TASK_EXECUTOR_ROLE = "ExecutorRole"; // Роль позиции исполнителя
            public const string TASK_STATE = "TaskState"; // Состояние задачи
            public const string TASK_DEADLINE_DATE = "TaskDeadlineDate"; // Срок выполнения задачи
            public const string TASK_WITH_VALIDATION_PHASE = "TaskWithValidationPhase"; // Требуется проверка приложенных файлов
            public const string TASK_INITIATOR_POSITION = "Initiator"; // Позиция инициатора

            public const string TASK_TITLE = "Title";
            public const string TASK_DESCRIPTION = "Description";

            public const string TASK_STAGE_ORDER = "Order"; // Порядок на этапе

            public const string TASK_DATE_OF_ASSIGNMENT = "DateOfAssignment";

            public const string TASK_MESSAGE_TEXT_ATTRIBUTE_NAME = "Task_message_text";

            public const string TASK_AGREEMENT = "TaskAgreement";
            public const string TASK_BY_COPY_TO = "TaskByCopyTo";
        }

        /// <summary>
        /// Type names as stored in the metadata before this update, compared exactly with
        /// MType.Name.
        /// </summary>
        static class OldSystemTypes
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

        /// <summary>
        /// Moves the value from oldName to newName and reports whether anything moved. An object
        /// without oldName is untouched and returns false, and an existing value under newName is
        /// overwritten. For example, {Title: "A"} renamed to X becomes {X: "A"}.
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

        public static void PreUpdate(SQLiteConnection connection)
        {
            List<Guid> objectsGids;
            // The ids are read and this selector disposed before the metadata and object selectors
            // are opened.
            using (var objectsAllGuidsSelector = new ObjectsAllGuidsSelector(connection))
            {
                objectsGids = objectsAllGuidsSelector.Select().ToList();
            }

            using (var metadataSelector = new MetadataSelector(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null)
                    return;

                // ToDictionary throws if two types share an Id. Objects whose TypeId has no entry
                // here are skipped below.
                var types = metadata.Types.ToDictionary(x => x.Id, x => x);

                using (var objectSelector = new ObjectSelector(connection))
                using (var objectUpdater = new ObjectUpdater(connection))
                {
                    foreach (var objectGid in objectsGids)
                    {
                        var @object = objectSelector.Select(objectGid);

                        MType type;
                        if (!types.TryGetValue(@object.TypeId, out type))
                            continue;

                        var updated = false;
                        // For File and Project_folder objects, the plain Title moves to the
                        // project-style title name.
                        if (type.Name == OldSystemTypes.PROJECT_FILE || type.Name == OldSystemTypes.PROJECT_FOLDER)
                        {
                            if (ReplaceAttribute(@object, OldSystemAttributes.PROJECT_ITEM_NAME, "Title 4C281306-E329-423A-AF45-7B39EC30273F"))
                                updated = true;
                        }

                        if (type.Name == OldSystemTypes.TASK ||
                            type.Name == OldSystemTypes.TASK_CHAT || 
                            type.Name == OldSystemTypes.TASK_CHAT_MESSAGE ||
                            type.Name == OldSystemTypes.TASK_FOLDER ||
                            type.Name == OldSystemTypes.TASK_STAGE || 
                            type.Name == OldSystemTypes.TASK_WORKFLOW)
                        {
                            // The two task title renames run in this order: a plain Title moves
                            // first, then a project-style title overwrites it if both exist.
                            // Example: an object with Title "A" and project-style title "B" ends
                            // with only the task title, holding "B".
                            if (ReplaceAttribute(@object, OldSystemAttributes.PROJECT_ITEM_NAME, "Title 578C65E3-A95E-44A5-942A-D3FA04956B82"))
                                updated = true;

                            if (ReplaceAttribute(@object, "Title 4C281306-E329-423A-AF45-7B39EC30273F", "Title 578C65E3-A95E-44A5-942A-D3FA04956B82"))
                                updated = true;
                        }

                        // This set is the union of the two previous ones, so each listed attribute
                        // is renamed on any of the eight types that carries it.
                        if (type.Name == OldSystemTypes.PROJECT_FILE ||
                            type.Name == OldSystemTypes.PROJECT_FOLDER ||
                            type.Name == OldSystemTypes.TASK ||
                            type.Name == OldSystemTypes.TASK_CHAT ||
                            type.Name == OldSystemTypes.TASK_CHAT_MESSAGE ||
                            type.Name == OldSystemTypes.TASK_FOLDER ||
                            type.Name == OldSystemTypes.TASK_STAGE ||
                            type.Name == OldSystemTypes.TASK_WORKFLOW)
                        {
                            // Each rename is tried independently; a false result just leaves
                            // updated as it was.
                            if (ReplaceAttribute(@object, OldSystemAttributes.IS_HIDDEN, "IsHidden FDF5475C-93FA-41F3-8243-F1810854DEBD"))
                                updated = true;

                            if (ReplaceAttribute(@object, OldSystemAttributes.TASK_EXECUTOR_POSITION, "Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"))
                                updated = true;

                            if (ReplaceAttribute(@object, OldSystemAttributes.TASK_EXECUTOR_ROLE, "ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B"))
                                updated = true;

                            if (ReplaceAttribute(@object, OldSystemAttributes.TASK_STATE, "TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"))
                                updated = true;

                            if (ReplaceAttribute(@object, OldSystemAttributes.TASK_DEADLINE_DATE, "TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05"))
                                updated = true;

                            if (ReplaceAttribute(@object, OldSystemAttributes.TASK_WITH_VALIDATION_PHASE, "TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264"))
                                updated = true;

                            if (ReplaceAttribute(@object, OldSystemAttributes.TASK_INITIATOR_POSITION, "Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7"))
                                updated = true;

                            if (ReplaceAttribute(@object, OldSystemAttributes.TASK_DESCRIPTION, "Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25"))
                                updated = true;

                            if (ReplaceAttribute(@object, OldSystemAttributes.TASK_STAGE_ORDER, "Order F06F94A0-2C3B-4C0C-B900-4AE422F2FAC7"))
                                updated = true;

                            if (ReplaceAttribute(@object, OldSystemAttributes.TASK_DATE_OF_ASSIGNMENT, "DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD"))
                                updated = true;

                            if (ReplaceAttribute(@object, OldSystemAttributes.TASK_MESSAGE_TEXT_ATTRIBUTE_NAME, "Task_message_text 05DD1EC5-6BC6-4901-B008-B1B648EC6ACD"))
                                updated = true;

                            if (ReplaceAttribute(@object, OldSystemAttributes.TASK_AGREEMENT, "TaskAgreement B4B97159-8CED-48F8-BED2-521E632F7A21"))
                                updated = true;

                            if (ReplaceAttribute(@object, OldSystemAttributes.TASK_BY_COPY_TO, "TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7"))
                                updated = true;
                        }

                        // Objects of other types, or of these types without any old names, are not
                        // rewritten.
                        if (updated)
                            objectUpdater.Update(@object);
                    }
                }
            }
        }

    }
}
