/*
 * Fetches one message whose type column equals 1 from a given chat and maps it through
 * MessageSelector.GetMessage, or returns null when the chat has none. The command is built once,
 * its chat-id parameter is reset on each call, and Dispose releases the command.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;


namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Выбирает первый попавшийся мессадж типе create_chat из чата
    /// </summary>
    public class ChatCreationMessageSelector
        : IDisposable
    {
        private readonly NpgsqlCommand _command;

        private readonly NpgsqlParameter _paramChatId;


        public ChatCreationMessageSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText =
                    "select id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type from " +
                    "   messages " + 
                    "where " +
                    "   chat_id = @chatId and " + "   type = 1 " + "limit 1",
            };

            _paramChatId = new NpgsqlParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };
            
            _command.Parameters.Add(_paramChatId);
        }


        public async Task<DMessage> SelectAsync(Guid chatId)
        {
            _paramChatId.Value = chatId;

            using (var reader = await _command.ExecuteReaderAsync())
                if (await reader.ReadAsync())
                {
                    var res = MessageSelector.GetMessage(reader);
                    // Id is assigned here from the id column after GetMessage has mapped the row.
                    res.Id = (Guid)reader["id"];
                    return res;
                }

            // Reached when the reader yields no row, so callers must handle a null result.
            return null;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
