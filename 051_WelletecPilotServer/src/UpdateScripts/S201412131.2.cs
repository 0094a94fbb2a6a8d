/*
 * When exactly two metadata types are named Chat_type, renames the one with the higher Id to
 * Chat_message_type. In every case it then increments metadata.Version and saves.
 */
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;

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
                var metadata = await selector.SelectAsync();
                if (metadata == null)
                {
                    throw new System.Exception("Failed to read metadata.");
                }

                var chatTypes = metadata.Types.Where(x => x.Name == TASK_CHAT).ToList();
                // With one Chat_type entry, or with three or more, nothing is renamed. Example:
                // ids 44 and 46 lead to 46 being renamed.
                if (chatTypes.Count == 2)
                {
                    // OrderBy is stable, so if both Ids are equal, the one later in list order is
                    // picked.
                    var secondChatType = chatTypes.OrderBy(x => x.Id).Last();
                    secondChatType.Name = TASK_CHAT_MESSAGE;
                }
                
                metadata.Version++;
                await updater.UpdateAsync(metadata);
            }
        }
    }
}
