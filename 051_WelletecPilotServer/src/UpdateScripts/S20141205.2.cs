/*
 * Adds a "Chat" object type named Chat_type to the metadata when no type has that name, then
 * increments metadata.Version and saves.
 */
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20141205 : DatabaseUpdateScript
    {
        public const string TASK_CHAT = "Chat_type";

        public override int PragmaToVersion => 20141205;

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
                
                // Id and Sort are the current maxima plus one; for example, max Id 43 and max Sort
                // 16 give Id 44 and Sort 17. Both are computed even when the type is not added.
                var chatType = new MType { Title = "Chat", Name = TASK_CHAT, Sort = ++currentSort, Kind = TypeKind.ObjectType, Id = ++currentTypeId };
                // Names are compared case-sensitively with !=.
                if(metadata.Types.All(x => x.Name != chatType.Name))
                    metadata.Types.Add(chatType);

                metadata.Version++;
                await updater.UpdateAsync(metadata);
            }
        }
    }
}
