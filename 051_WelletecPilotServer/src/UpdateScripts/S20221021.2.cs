/*
 * Creates the third_party_info table in the messages database at schema version 20221021, mapping
 * a unique text key to a message id that references messages.id.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20221021 : DatabaseUpdateScript
    {
        private const string CREATE_TABLE_SCRIPT =
@"
CREATE TABLE IF NOT EXISTS [third_party_info](
  [third_party_info] TEXT PRIMARY KEY NOT NULL UNIQUE, 
  [messageId] UNIQUEIDENTIFIER NOT NULL REFERENCES [messages]([id]));
";

        public override int PragmaToVersion => 20221021;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            // The command runs on messagesConnection, not the main connection, and IF NOT EXISTS
            // lets it run again without error.
            using (SQLiteCommand command = new SQLiteCommand(CREATE_TABLE_SCRIPT, messagesConnection))
            {
                command.CommandType = System.Data.CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
