/*
 * Adds a single FileType type named Chat_type, titled Chat, with Id and Sort one above the current
 * maximums. It then increments the metadata Version and saves it; with no metadata stored, nothing
 * is written.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Add Chat_type type
    /// </summary>
    static class From17To18
    {
        public const string UPDATE = @"
PRAGMA user_version = 20141205;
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
                    int lastTypeId = meta.Types.Max(t => t.Id);
                    int tsort = meta.Types.Max(t => t.Sort);

                    // Example: a maximum Id of 24 and Sort of 11 give the new type Id 25 and Sort
                    // 12.
                    meta.Types.Add(new MType { Title = "Chat", Name = "Chat_type", Sort = ++tsort, Kind = TypeKind.FileType, Id = ++lastTypeId });

                    meta.Version++;
                    updater.Update(meta);
                }
            }
        }
    }

}
