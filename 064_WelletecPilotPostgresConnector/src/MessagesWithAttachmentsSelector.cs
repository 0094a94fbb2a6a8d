/*
 * Pages through a chat's messages that have at least one message_relations row of type 1 and a
 * type listed in Constants.ReadableMessageTypes. The messages are limited to a server-time window.
 * The constructor builds a format string with a {0} slot for the sort direction, plus four
 * reusable parameters. SelectAsync fills in the parameters, formats asc or desc into the command
 * text and maps each row with MessageSelector.GetMessage. select distinct merges the repeated rows
 * the join yields when a message has several type-1 relations.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessagesWithAttachmentsSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramFromDate;
        private readonly NpgsqlParameter _paramToDate;
        private readonly NpgsqlParameter _paramLimit;

        private readonly string _commandTextFormat;

        public MessagesWithAttachmentsSelector(NpgsqlConnection connection)
        {
            // The type filter becomes literal comparisons joined by or, built once when the object
            // is created. For example, types 1 and 3 give "messages.type = 1 or messages.type =
            // 3".
            _commandTextFormat =
                "select distinct " +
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
                    "message_relations " +
                    "on " +
                    "messages.id = message_relations.message_id " +
                "where " +
                    "messages.chat_id = @chatId and " +
                    "( " +
                        string.Join(" or ", Constants.ReadableMessageTypes.Select(x => $"messages.type = {(int)x} ")) +
                    ") and " +
                    "date_time_server_utc > @dateFrom and " +
                    "date_time_server_utc <= @dateTo and " +
                    "message_relations.type = 1 " +
                "order by " +
                    "date_time_server_utc {0} limit @limit";

            _command = new NpgsqlCommand { Connection = connection };
            _paramFromDate = new NpgsqlParameter { DbType = DbType.DateTime, ParameterName = "@dateFrom" };
            _paramToDate = new NpgsqlParameter { DbType = DbType.DateTime, ParameterName = "@dateTo" };
            _paramChatId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@chatId" };
            _paramLimit = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@limit" };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramLimit);
        }

        /// <summary>
        /// The window excludes dateFromUtc and includes dateToUtc. For example, from 10:00 to 11:00
        /// returns a message at 11:00 but not one at 10:00. maxCount becomes the SQL limit.
        /// </summary>
        public async Task<List<DMessage>> SelectAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount, bool descendingOrder)
        {
            _paramToDate.Value = dateToUtc;
            _paramFromDate.Value = dateFromUtc;
            _paramChatId.Value = chatId;
            _paramLimit.Value = maxCount;
            // Sort direction cannot be passed as an SQL parameter, so it is spliced into the text.
            // Only the two fixed literals below can reach it.
            if (descendingOrder)
                _command.CommandText = string.Format(_commandTextFormat, "desc");
            else
                _command.CommandText = string.Format(_commandTextFormat, "asc");

            var result = new List<DMessage>();
            using (var reader = await _command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var message = MessageSelector.GetMessage(reader);
                    message.Id = (Guid)reader["id"];
                    result.Add(message);
                }
            }
            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
