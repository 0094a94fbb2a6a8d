/*
 * Fetches a single message from a chat that has a message_person row for the given person,
 * choosing the earliest by server time, or returns null when there is none. The command and its
 * two parameters are built once in the constructor and reused. SelectAsync fills in the values,
 * reads at most one row, maps it through MessageSelector.GetMessage and then sets the id from the
 * id column.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    public class LastUnreadMessageSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramPersonId;

        public LastUnreadMessageSelector(NpgsqlConnection connection)
        {
            // Only messages columns are selected, so the column named id is unambiguous for the
            // mapping in SelectAsync. Ascending order with limit 1 yields the oldest matching
            // message.
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "select " +
                                "messages.id, " +
                                "messages.data, " +
                                "messages.creator_id, " +
                                "messages.date_time_server_utc, " +
                                "messages.date_time_local_utc, " +
                                "messages.chat_id, " +
                                "messages.related_message_id, " +
                                "messages.type " +
                                "from " +
                                "messages " +
                                "inner join " +
                                "     message_person on " +
                                "     message_person.message_id = messages.id " +
                                "where " +
                                "     messages.chat_id = @chatId and " +
                                "     message_person.person_id = @personId " +
                                "order by " +
                                "     messages.date_time_server_utc asc " +
                                "limit 1"
            };

            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = DbType.Guid };
            _paramPersonId = new NpgsqlParameter { ParameterName = "@personId", DbType = DbType.Int32 };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
        }

        public async Task<DMessage> SelectAsync(Guid chatId, int personId)
        {
            // The parameters are bound by name, so the order of these assignments does not matter.
            _paramPersonId.Value = personId;
            _paramChatId.Value = chatId;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                // When there is no row, the person has no message_person entry in that chat, and
                // the caller gets null instead of an exception.
                if (!await reader.ReadAsync())
                    return null;

                var message = MessageSelector.GetMessage(reader);
                message.Id = (Guid)reader["id"];
                return message;
            }
        }

        /// <summary>
        /// Disposes only the command; the connection belongs to whoever passed it in.
        /// </summary>
        public void Dispose()
            => _command.Dispose();
    }
}
