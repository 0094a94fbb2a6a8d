/*
 * Pages through messages whose type passes the filter MessageTypeHelper builds for the type
 * column, ordered by server time, and turns each row into a DMessage. The constructor prepares one
 * command with two positional parameters, and Execute only sets their values and reruns it, so one
 * instance serves any number of pages until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    public class MessagesAllSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLimit;
        private readonly SQLiteParameter _paramOffset;

        public MessagesAllSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type " +
                              "FROM [messages] " +
                              "WHERE ( " + MessageTypeHelper.GetTypesToLoadInSearchSqlRequest("type") + ") " +
                              "ORDER BY date_time_server_utc " +
                              "LIMIT ? " +
                              "OFFSET ?"
            };
            _paramLimit = new SQLiteParameter { DbType = DbType.Int64 };
            _paramOffset = new SQLiteParameter { DbType = DbType.Int64 };
            // Positional ? parameters bind in the order they are added, so the limit must be added
            // before the offset to match LIMIT ? OFFSET ?.
            _command.Parameters.Add(_paramLimit);
            _command.Parameters.Add(_paramOffset);
        }

        /// <summary>
        /// Returns up to limit rows after skipping offset rows. For example, limit 50 with offset
        /// 100 gives matching rows 101 to 150. Cancellation is checked before each row is
        /// converted, and rows already read are lost when it throws.
        /// </summary>
        public List<DMessage> Execute(long limit, long offset, CancellationToken ct)
        {
            _paramLimit.Value = limit;
            _paramOffset.Value = offset;
            using (SQLiteDataReader reader = _command.ExecuteReader())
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

        /// <summary>
        /// Expects the reader positioned on a row with all the named columns. Type goes through
        /// Convert.ToInt32 instead of a direct cast, so any integer width maps to the enum.
        /// </summary>
        public static DMessage GetMessage(SQLiteDataReader reader)
        {
            var message = new DMessage
            {
                Id = (Guid) reader["id"],
                Data = reader["data"] as byte[],
                CreatorId = (int) reader["creator_id"],
                ServerDate = (DateTime) reader["date_time_server_utc"],
                LocalDate = (DateTime) reader["date_time_local_utc"],
                ChatId = (Guid) reader["chat_id"],
                Type = (MessageType) Convert.ToInt32(reader["type"])
            };
            // A DBNull value fails the as Guid? conversion, which leaves RelatedMessageId null.
            var relatedMessageId = reader["related_message_id"];
            if (relatedMessageId != null)
            {
                message.RelatedMessageId = relatedMessageId as Guid?;
            }
            return message;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
