/*
 * Builds a partial index on messages ordered by chat and descending server time in the messages
 * database. Only rows whose type passes the filter from MessageTypeHelper are included.
 */
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20261016_LastMessageColumnDelete : DatabaseUpdateScript
    {
		/// <summary>
		/// A const cannot hold a method call result, so this is an instance field whose WHERE
		/// clause is built when the script object is created.
		/// </summary>
		public string COMMAND_INDEX = "CREATE INDEX IF NOT EXISTS indx_messages_chat_last_type ON messages (chat_id, date_time_server_utc DESC) " +
		                              $"WHERE {MessageTypeHelper.GetTypesForLastMessageInChat("type")};";

        public override int PragmaToVersion => 20261016;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            using var command = new SQLiteCommand(COMMAND_INDEX, messagesConnection);
            command.CommandTimeout = 600;
            await command.ExecuteNonQueryAsync();
        }
    }
}
