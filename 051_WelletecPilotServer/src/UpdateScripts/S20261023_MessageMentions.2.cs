/*
 * Adds the is_mention column, defaulting to 0, to message_person in the messages database, but
 * only after checking the table's columns for it.
 */
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20261023_MessageMentions : DatabaseUpdateScript
    {
        private const string COMMAND = "ALTER TABLE [message_person] ADD COLUMN [is_mention] BOOL NOT NULL DEFAULT 0;";

        public override int PragmaToVersion => 20261023;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            // SQLite's ALTER TABLE ADD COLUMN fails on an existing column, so this check lets the
            // script run again without error.
            if (await HasMentionColumnAsync(messagesConnection))
                return;

            using var command = new SQLiteCommand(COMMAND, messagesConnection);
            await command.ExecuteNonQueryAsync();
        }

        private static async Task<bool> HasMentionColumnAsync(SQLiteConnection connection)
        {
            using var command = new SQLiteCommand("PRAGMA table_info(message_person)", connection);
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                if (reader.GetString(1) == "is_mention")
                    return true;
            }

            return false;
        }
    }
}
