/*
 * Adds a system type named Chat_message_type, titled Chat Message, to the metadata when no type
 * has that name, then raises Version by one and saves the metadata.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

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
                var meta = await selector.SelectAsync();
                if (meta == null) throw new Exception("Failed to read metadata.");

                var lastTypeId = meta.Types.Max(t => t.Id);
                var currentSort = meta.Types.Max(t => t.Sort);

                // Takes the next id and sort after the current maxima. With max id 45 and max sort
                // 17, it gets 46 and 18.
                var chatMessageType = new MType
                {
                    Title = "Chat Message",
                    Name = TASK_CHAT_MESSAGE,
                    Sort = ++currentSort,
                    Kind = TypeKind.System,
                    Id = ++lastTypeId,
                };

                // The name comparison is exact and case-sensitive; on a match, the counters
                // computed above go unused.
                if (meta.Types.All(x => x.Name != chatMessageType.Name)) 
                    meta.Types.Add(chatMessageType);

                meta.Version++;
                await updater.UpdateAsync(meta);
            }
        }
    }
}
