/*
 * Where the metadata holds exactly two types named Chat_type, renames the one with the larger Id
 * to Chat_message_type. Whenever metadata exists, the Version is incremented and the metadata
 * saved, whether or not a rename happened.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Rename the second Chat_type type to Chat_message_type
    /// </summary>
    static class From19To20
    {
        public const string UPDATE = @"
PRAGMA user_version = 201412131;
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


                    var types = meta.Types.Where(x=>x.Name == "Chat_type").ToList();
                    // One match, or three or more, are left alone. Example: types 25 and 26 both
                    // named Chat_type turn type 26 into Chat_message_type.
                    if (types.Count == 2)
                    {
                        types.OrderBy(x => x.Id).Last().Name = "Chat_message_type";

                    }

                    meta.Version++;
                    updater.Update(meta);
                }
            }
        }
    }

}
