/*
 * Adds a "Chat Message" object type named Chat_message_type when no type has that name, then
 * increments metadata.Version and saves the metadata whether or not it changed.
 */
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20141213 : DatabaseUpdateScript
    {
        public const string TASK_CHAT_MESSAGE = "Chat_message_type";

        public override int PragmaToVersion => 20141213;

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

                var currentTypeId = metadata.Types.Max(t => t.Id);
                var currentSort = metadata.Types.Max(t => t.Sort);

                // Built from the current maxima plus one before the name check; for example, max
                // Id 44 and max Sort 17 give Id 45 and Sort 18. Max throws if Types is empty.
                var chatMessageType = new MType { Title = "Chat Message", Name = TASK_CHAT_MESSAGE, Sort = ++currentSort, Kind = TypeKind.ObjectType, Id = ++currentTypeId };
                if (metadata.Types.All(x => x.Name != chatMessageType.Name))
                    metadata.Types.Add(chatMessageType);

                metadata.Version++;
                await updater.UpdateAsync(metadata);
            }
        }
    }
}
