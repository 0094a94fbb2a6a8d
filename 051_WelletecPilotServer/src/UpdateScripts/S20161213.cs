/*
 * Adds task-related attributes and parent-child links to stored metadata types. The metadata is
 * read once, changed in memory and written back as a new version. UpdateMainAsync finds six types
 * by exact name, then calls AddAttribute and AddChild, which both skip anything already present,
 * so a second run on the same data adds no duplicates. CreateAttribute falls back to GetTitle to
 * cut a readable title out of the stored name.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20161213 : DatabaseUpdateScript
    {
        /// <summary>
        /// These are exact type names looked up in the metadata; a type whose name differs in any
        /// character counts as missing.
        /// </summary>
        public const string TASK = "Task";
        public const string TASK_STAGE = "Task_Stage";
        public const string TASK_WORKFLOW = "Task_Workflow";
        public const string TASK_FOLDER = "Task_Folder";
        public const string TASK_CHAT = "Chat_type";
        public const string TASK_CHAT_MESSAGE = "Chat_message_type";

        public override int PragmaToVersion
        {
            get { return 20161213; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metaSelector = new MetadataSelector(connection.AsConnectionPool()))
            using (var metaUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metaSelector.SelectAsync();
                // With no metadata there is nothing to extend, so the step ends without writing.
                if (metadata == null)
                    return;

                var taskType = metadata.Types.FirstOrDefault(t => t.Name == TASK);
                var chatMessageType = metadata.Types.FirstOrDefault(t => t.Name == TASK_CHAT_MESSAGE);
                var workflowType = metadata.Types.FirstOrDefault(t => t.Name == TASK_WORKFLOW);
                var stageType = metadata.Types.FirstOrDefault(t => t.Name == TASK_STAGE);
                var taskFolderType = metadata.Types.FirstOrDefault(t => t.Name == TASK_FOLDER);
                var taskChatType = metadata.Types.FirstOrDefault(t => t.Name == TASK_CHAT);
                // All six types must exist because the links below join them to each other; if any
                // one is missing, nothing is changed.
                if (taskType == null || chatMessageType == null || workflowType == null || stageType == null || taskFolderType == null || taskChatType == null)
                    return;

                // Each name holds a word and an identifier joined by a space or an underscore; the
                // title is the part before that separator, so "Executor <id>" gets the title
                // "Executor".
                AddAttribute(taskType, "Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3", MAttrType.Integer);
                AddAttribute(taskType, "ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B", MAttrType.String);
                AddAttribute(taskType, "TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", MAttrType.String);
                AddAttribute(taskType, "TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05", MAttrType.DateTime);
                AddAttribute(taskType, "TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264", MAttrType.String);
                AddAttribute(taskType, "Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7", MAttrType.Integer);
                AddAttribute(taskType, "Title 578C65E3-A95E-44A5-942A-D3FA04956B82", MAttrType.String);
                AddAttribute(taskType, "Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25", MAttrType.String);
                AddAttribute(taskType, "DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD", MAttrType.DateTime);
                AddAttribute(taskType, "TaskAgreement B4B97159-8CED-48F8-BED2-521E632F7A21", MAttrType.String);
                // The explicit title "TaskAuditors" replaces "TaskByCopyTo", which GetTitle would
                // otherwise give.
                AddAttribute(taskType, "TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7", MAttrType.Array, "TaskAuditors");
                AddAttribute(taskType, "TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", MAttrType.Integer);
                AddAttribute(taskType, "DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082", MAttrType.DateTime);
                AddAttribute(taskType, "DateOfStart_697B8750-588C-4D70-8BCB-0F0D2BFDDEF0", MAttrType.DateTime);
                AddAttribute(taskType, "DateOfRevocation_FC69398D-5C11-4274-B68C-A3B2C6FF6FA5", MAttrType.DateTime);
                AddAttribute(taskType, "Tags_BCA19031-E5A1-49D3-A55F-47B30A8F7243", MAttrType.Array);
                AddAttribute(taskType, "TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC", MAttrType.Integer);
                // Listing the task type as its own child allows task objects under task objects;
                // the chat type also becomes a child of the task.
                AddChild(taskType, taskType);
                AddChild(taskType, taskChatType);

                // A space is found here, so the title keeps its underscores: "Task_message_text".
                AddAttribute(chatMessageType, "Task_message_text 05DD1EC5-6BC6-4901-B008-B1B648EC6ACD", MAttrType.String);
                AddChild(taskChatType, chatMessageType);

                // Attribute lists are per type, so Title, Description and Initiator are added to
                // the workflow type even though the task type already has them.
                AddAttribute(workflowType, "Title 578C65E3-A95E-44A5-942A-D3FA04956B82", MAttrType.String);
                AddAttribute(workflowType, "Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25", MAttrType.String);
                AddAttribute(workflowType, "Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7", MAttrType.Integer);
                AddChild(workflowType, stageType);

                AddAttribute(stageType, "Order F06F94A0-2C3B-4C0C-B900-4AE422F2FAC7", MAttrType.Integer);
                AddChild(stageType, taskType);

                // The resulting chain is: a folder holds folders and workflows, a workflow holds
                // stages, and a stage holds tasks.
                AddAttribute(taskFolderType, "Name", MAttrType.String);
                AddChild(taskFolderType, taskFolderType);
                AddChild(taskFolderType, workflowType);

                // The version is raised whenever all six types were found, even if every attribute
                // and child already existed.
                metadata.Version++;
                await metaUpdater.UpdateAsync(metadata);
            }
        }

        private static void AddAttribute(MType type, string name, MAttrType attrType, string attrTitle = null)
        {
            // Matching is by exact Name only; an existing attribute with that name keeps its old
            // type and title.
            if (!type.Attributes.Exists(a => a.Name == name))
                type.Attributes.Add(CreateAttribute(name, attrType, attrTitle));
        }

        private static void AddChild(MType parent, MType child)
        {
            // Children hold type ids rather than type objects, so a link is identified by the
            // child's Id.
            if (!parent.Children.Contains(child.Id))
                parent.Children.Add(child.Id);
        }

        private static MAttribute CreateAttribute(string name, MAttrType type, string title = null)
        {
            if (string.IsNullOrEmpty(title))
                title = GetTitle(name);

            return new MAttribute { Name = name, Title = title, Type = type, ShowInTree = false };
        }

        private static string GetTitle(string name)
        {
            // A space is tried first. "Tags_<id>" has no space, so it gives one part and is then
            // split on '_' to give "Tags". A name with neither separator, such as "Name", comes
            // back whole.
            var result = name.Split(' ');
            if (result.Length == 1)
                result = name.Split('_');

            return result.FirstOrDefault();
        }
    }
}
