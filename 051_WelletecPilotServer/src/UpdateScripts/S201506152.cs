/*
 * Marks metadata types as service types and saves the metadata as version 201506152. Every
 * SYSTEM-kind type is flagged, and so are the type with id 0 and the named legacy project and task
 * types; all other types keep their IsService value. The metadata version is incremented once and
 * the whole metadata is written back.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S201506152 : DatabaseUpdateScript
    {
        public const string TASK = "Task";

        #region TASK_TYPES
        public const string TASK_STAGE = "Task_Stage";
        public const string TASK_WORKFLOW = "Task_Workflow";
        public const string TASK_FOLDER = "Task_Folder";
        public const string TASK_CHAT = "Chat_type";
        public const string TASK_CHAT_MESSAGE = "Chat_message_type";
        #endregion

        public override int PragmaToVersion
        {
            get
            {
                return 201506152;
            }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            {
                using (var updater = new MetadataUpdater(connection))
                {
                    var meta = await selector.SelectAsync();
                    if (meta == null) throw new Exception("Failed to read metadata.");

                    foreach (var type in meta.Types)
                    {

                        // SYSTEM types are flagged here and the name checks below are skipped for
                        // them.
                        if (type.Kind == TypeKind.SYSTEM)
                        {
                            type.IsService = true;
                            continue;
                        }
                        // Id 0 matches whatever its name; File and Project_folder are compared as
                        // literals while the task names use the class constants.
                        if (type.Id == 0 || type.Name == "File" ||
                                     type.Name == "Project_folder" ||
                                     type.Name == TASK ||
                                     type.Name == TASK_CHAT ||
                                     type.Name == TASK_CHAT_MESSAGE ||
                                     type.Name == TASK_FOLDER ||
                                     type.Name == TASK_STAGE ||
                                     type.Name == TASK_WORKFLOW)
                        {
                            type.IsService = true;
                        }
                    }
                    meta.Version++;
                    await updater.UpdateAsync(meta);
                }
            }
        }
    }
}
