/*
 * Rebuilds the chat index on the messages database so it covers chat id, type, creator id and
 * server UTC time in descending order. Only UpdateMessagesAsync is overridden, and it does not use
 * the main connection. The drop and the create run as one command text, in that order.
 */
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20200128 : DatabaseUpdateScript
    {
       private const string CREATE_INDEX = @"DROP INDEX [indx_messages_chat];" +
                                           @"CREATE INDEX [indx_messages_chat] ON [messages] ([chat_id], [type], [creator_id], [date_time_server_utc] DESC);";

        public override int PragmaToVersion => 20200128;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            using (var command = new SQLiteCommand(CREATE_INDEX, messagesConnection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
