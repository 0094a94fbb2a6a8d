/*
 * Creates a partial index on messages in the messages database, ordered by chat and then newest
 * server time first. It covers only rows that match the filter text
 * MessageTypeHelper.GetTypesForLastMessageInChat builds for the column named type.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20261016_LastMessageColumnDelete : DatabaseUpdateScript
    {

      /// <summary>
      /// This is an instance field, not a const, because its text includes the result of a method
      /// call.
      /// </summary>
      public string COMMAND_INDEX = $@"CREATE INDEX IF NOT EXISTS indx_messages_chat_last_type ON messages (chat_id, date_time_server_utc DESC) WHERE {MessageTypeHelper.GetTypesForLastMessageInChat("type")};";

        public override int PragmaToVersion => 20261016;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            using (var command = new SQLiteCommand(COMMAND_INDEX, messagesConnection))
            {
                command.CommandTimeout = 600;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
