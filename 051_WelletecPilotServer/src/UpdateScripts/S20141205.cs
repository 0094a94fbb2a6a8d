/*
 * Adds a system type named Chat_type, titled Chat, to the metadata unless a type of that name
 * exists, then raises Version and saves.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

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
                var meta = await selector.SelectAsync();
                if (meta == null) throw new Exception("Failed to read metadata.");

                var lastTypeId = meta.Types.Max(t => t.Id);
                var currentSort = meta.Types.Max(t => t.Sort);

                // Id and sort are the current maxima plus one, so max id 44 gives id 45.
                var chatType = new MType
                {
                    Title = "Chat",
                    Name = TASK_CHAT,
                    Sort = ++currentSort,
                    Kind = TypeKind.System,
                    Id = ++lastTypeId,
                };

                if (meta.Types.All(x => x.Name != chatType.Name)) 
                    meta.Types.Add(chatType);

                // Version is raised and saved even when the type already existed and nothing was
                // added.
                meta.Version++;
                await updater.UpdateAsync(meta);
            }
        }
    }
}
