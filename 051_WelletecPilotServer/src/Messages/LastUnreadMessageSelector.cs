/*
 * Finds, for one chat and one person, the message with the earliest server timestamp among those
 * that still have a message_person row for that person, or null when there is none. The query runs
 * through the connection pool, and the row is turned into a DMessage by MessageSelector.GetMessage
 * before its id is filled in.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    internal class LastUnreadMessageSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramPersonId;

        public LastUnreadMessageSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The inner join keeps only messages with a message_person row for the person;
            // ascending order with limit 1 then picks the oldest, e.g. matching rows at 10:00 and
            // 10:05 give the 10:00 message.
            _command = new SQLiteCommand
            {
                CommandText = "select messages.id, messages.data, messages.creator_id, messages.date_time_server_utc, messages.date_time_local_utc, messages.chat_id, messages.related_message_id, messages.type " +
                              "from messages inner join " +
                              "     message_person on " +
                              "     message_person.[message_id] = messages.id where " +
                              "     messages.[chat_id] = @chatId and " +
                              "     message_person.[person_id] = @personId " +
                              "order by " +
                              "     messages.[date_time_server_utc] asc limit 1"
            };

            _paramChatId = new SQLiteParameter(DbType.Guid)
            {
                ParameterName = "@chatId"
            };
            _paramPersonId = new SQLiteParameter(DbType.Int32)
            {
                ParameterName = "@personId"
            };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
        }

        public async Task<DMessage> ExecuteAsync(Guid chatId, int personId)
        {
            // Both values go into parameter objects shared by every call, so a call must finish
            // before the next one sets them.
            _paramPersonId.Value = personId;
            _paramChatId.Value = chatId;
            return await _connectionPool.ExecuteCommandAsync(_command,
               async () =>
               {
                   using (var reader = await _command.ExecuteReaderAsync())
                   {
                       // No matching row means nothing is pending for this person in this chat,
                       // and the caller gets null instead of an exception.
                       if (!await reader.ReadAsync())
                           return null;

                       var message = MessageSelector.GetMessage(reader);
                       // The id is read from the id column and set after GetMessage builds the
                       // rest.
                       message.Id = (Guid)reader["id"];
                       return message;
                   }
               });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
