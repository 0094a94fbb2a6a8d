/*
 * Update script to version 201506152 that marks types as service types in the metadata. It covers
 * every type of System kind, the type with id 0, and the file, project-folder and task-related
 * types listed by name. The changed metadata is saved with its version raised by one.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S201506152 : DatabaseUpdateScript
    {
        /// <summary>
        /// Names matched against MType.Name below; they are the same task type names used by
        /// S20150610.
        /// </summary>
        public const string TASK = "Task";
        public const string TASK_STAGE = "Task_Stage";
        public const string TASK_WORKFLOW = "Task_Workflow";
        public const string TASK_FOLDER = "Task_Folder";
        public const string TASK_CHAT = "Chat_type";
        public const string TASK_CHAT_MESSAGE = "Chat_message_type";

        public override int PragmaToVersion
        {
            get { return 201506152; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            using (var updater = new MetadataUpdater(connection))
            {
                var metadata = await selector.SelectAsync();
                
                if (metadata == null)
                    throw new System.Exception("Failed to read metadata.");

                // IsService is only ever set to true here; a type that meets neither condition
                // keeps its current value.
                foreach (var type in metadata.Types)
                {
                    if (type.Kind == DataClasses.TypeKind.System) // задачи не были системными
                        type.IsService = true;

                    if (type.Id == 0 || type.Name == "File" || type.Name == "Project_folder" || type.Name == TASK ||
                        type.Name == TASK_CHAT || type.Name == TASK_CHAT_MESSAGE || type.Name == TASK_FOLDER ||
                        type.Name == TASK_STAGE || type.Name == TASK_WORKFLOW)
                    {
                        type.IsService = true;
                    }
                }

                metadata.Version++;
                await updater.UpdateAsync(metadata);
            }
        }
    }
}
