/*
 * Renames one of two types both named Chat_type to Chat_message_type, then raises Version and
 * saves the metadata.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S201412131 : DatabaseUpdateScript
    {
        public const string TASK_CHAT = "Chat_type";
        public const string TASK_CHAT_MESSAGE = "Chat_message_type";

        public override int PragmaToVersion => 201412131;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var updater = new MetadataUpdater(connection))
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var meta = await selector.SelectAsync();
                if (meta == null) throw new Exception("Failed to read metadata.");

                var taskChatTypes = meta.Types.Where(x => x.Name == TASK_CHAT).ToList();
                // Only exactly two matches are handled; none, one, or three or more matches leave
                // every name as it is.
                if (taskChatTypes.Count == 2)
                {
                    // The type with the higher id is renamed, so ids 45 and 46 leave 45 as
                    // Chat_type.
                    taskChatTypes.OrderBy(x => x.Id).Last().Name = TASK_CHAT_MESSAGE;
                }

                meta.Version++;
                await updater.UpdateAsync(meta);
            }
        }
    }
}
