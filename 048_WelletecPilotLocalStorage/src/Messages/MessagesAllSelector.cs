/*
 * Reads messages one page at a time in server-time order and maps each row into a DMessage. The
 * constructor prepares one command with two positional parameters. Execute rebinds limit and
 * offset on each call, so one instance serves successive pages until Dispose.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading;

namespace Welletec.Pilot.LocalStorage.Messages
{
    public class MessagesAllSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLimit;
        private readonly SQLiteParameter _paramOffset;

        public MessagesAllSelector(SQLiteConnection connection)
        {
            // The ? placeholders bind by position, so the limit parameter must be added before the
            // offset parameter.
            _command = new SQLiteCommand(connection) { CommandText = "SELECT id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type FROM [messages] ORDER BY date_time_server_utc LIMIT ? OFFSET ?" };
            _paramLimit = new SQLiteParameter { DbType = DbType.Int64 };
            _paramOffset = new SQLiteParameter { DbType = DbType.Int64 };
            _command.Parameters.Add(_paramLimit);
            _command.Parameters.Add(_paramOffset);
        }
        
        /// <summary>
        /// Example: limit 50 and offset 100 return rows 101 to 150. Cancellation is checked before
        /// each row is mapped and throws, which discards the partial list.
        /// </summary>
        public List<DMessage> Execute(long limit, long offset, CancellationToken ct)
        {
            _paramLimit.Value = limit;
            _paramOffset.Value = offset;
            using (var reader = _command.ExecuteReader())
            {
                var result = new List<DMessage>();
                while (reader.Read())
                {
                    ct.ThrowIfCancellationRequested();
                    var message = GetMessage(reader);
                    result.Add(message);
                }
                return result;
            }
        }

        public static DMessage GetMessage(SQLiteDataReader reader)
        {
            var message = new DMessage();

            message.Id = (Guid)reader["id"];
            message.Data = reader["data"] as byte[];
            message.CreatorId = (int)reader["creator_id"];
            // A null server timestamp becomes null through the as-cast instead of throwing.
            message.ServerDate = reader["date_time_server_utc"] as DateTime?;
            message.LocalDate = (DateTime)reader["date_time_local_utc"];
            message.ChatId = (Guid)reader["chat_id"];
            message.Type = (MessageType)Convert.ToInt32(reader["type"]);
            var relatedMessageId = reader["related_message_id"];
            if (relatedMessageId != null)
                message.RelatedMessageId = relatedMessageId as Guid?;

            return message;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
