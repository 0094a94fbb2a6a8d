/*
 * Adds a non-null is_viewer_only column, defaulting to 0, to the chat_members table on the given
 * SQLite connection.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public class S20200923
    {
        private const string COMMAND_TEXT = "alter table [chat_members] add [is_viewer_only] boolean default 0 not null;";

        public static async Task UpdateAsync(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(COMMAND_TEXT, connection))
                await command.ExecuteNonQueryAsync();
        }
    }
}
