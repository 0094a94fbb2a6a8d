using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20261023_MessageMentions : DatabaseUpdateScript
    {
        /// <summary>
        /// SQLite requires a non-null default when adding a NOT NULL column. Existing rows get 0.
        /// </summary>
        private const string COMMAND =
            "ALTER TABLE [message_person] ADD COLUMN [is_mention] BOOL NOT NULL DEFAULT 0;";

        public override int PragmaToVersion => 20261023;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            if (await HasMentionColumnAsync(messagesConnection))
                return;

            using (var command = new SQLiteCommand(COMMAND, messagesConnection))
            {
                await command.ExecuteNonQueryAsync();
            }
        }

        private static async Task<bool> HasMentionColumnAsync(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand("PRAGMA table_info(message_person)", connection))
            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // Index 1 of each table_info row is the column name; the match is exact.
                    if (reader.GetString(1) == "is_mention")
                        return true;
                }
            }

            return false;
        }
    }
}
