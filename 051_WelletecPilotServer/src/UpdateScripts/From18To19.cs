/*
 * Adds a single FileType type named Chat_message_type, titled Chat Message, numbered one past the
 * current maximum Id and Sort. It then increments the metadata Version and saves it; absent
 * metadata means no write.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Add Chat_message_type type
    /// </summary>
    static class From18To19
    {
        public const string UPDATE = @"
PRAGMA user_version = 20141213;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var updater = new MetadataUpdater(connection))
            {
                using (var selector = new MetadataSelector(connection))
                {
                    var meta = selector.Select();
                    if (meta == null)
                        return;
                    // The initializer pre-increments both values, so the stored maximums
                    // themselves are never reused. At least one type must exist for Max to
                    // succeed.
                    int lastTypeId = meta.Types.Max(t => t.Id);
                    int tsort = meta.Types.Max(t => t.Sort);

                    meta.Types.Add(new MType { Title = "Chat Message", Name = "Chat_message_type", Sort = ++tsort, Kind = TypeKind.FileType, Id = ++lastTypeId });

                    meta.Version++;
                    updater.Update(meta);
                }
            }
        }
    }

}
