/*
 * Replaces the chat index on the messages table with one keyed on chat, type, creator and
 * descending server UTC time.
 */
using System.Data.SQLite;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20200128 : DatabaseUpdateScript
    {
        private const string CREATE_INDEX =
            "DROP INDEX [indx_messages_chat];" + // удаляем старый индекс
            "CREATE INDEX [indx_messages_chat] ON [messages] ([chat_id], [type], [creator_id], [date_time_server_utc] DESC);"; // создаем его по новому

        public override int PragmaToVersion => 20200128;

        /// <summary>
        /// Only the messages connection is used. The drop and create run as one command text, and
        /// DROP INDEX without IF EXISTS requires the old index to exist.
        /// </summary>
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
