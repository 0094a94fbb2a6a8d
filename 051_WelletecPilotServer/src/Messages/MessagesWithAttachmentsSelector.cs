/*
 * Pages through the messages of one chat that carry at least one attachment relation and have a
 * type in Constants.ReadableMessageTypes, within a server-time window and up to a maximum count.
 * The SQL is built once as a format string whose only open slot is the sort direction. Each
 * SelectAsync call fills that slot, sets the parameters and runs the query through the connection
 * pool, building each message with MessageSelector.GetMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    internal class MessagesWithAttachmentsSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramFromDate;
        private readonly SQLiteParameter _paramToDate;
        private readonly SQLiteParameter _paramLimit;
        /// <summary>
        /// Holds the query with a {0} slot for asc or desc, because a sort direction can't be
        /// passed as a SQL parameter.
        /// </summary>
        private readonly string _commandTextFormat;

        public MessagesWithAttachmentsSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Distinct keeps one row per message: a message with two attachment relations matches
            // the join twice but is returned once.
            _commandTextFormat = "select distinct messages.id, messages.data, messages.creator_id, " +
                                 "messages.date_time_server_utc, messages.date_time_local_utc, messages.chat_id, " +
                                 "messages.related_message_id, messages.type " +
                                 "from [messages] inner join [relations] on [messages].id = [relations].message_id " +
                                 "where [messages].chat_id = @chatId and ( " +
                                 $"{string.Join(" or ", Constants.ReadableMessageTypes.Select(x => $"messages.[type] = {(int)x} "))}" +
                                 ") and " +
                                 $"[date_time_server_utc] > @dateFrom and " +
                                 $"[date_time_server_utc] <= @dateTo and " +
                                 $"relations.type = {(int)ChatRelationType.Attach} " +
                                 "order by [date_time_server_utc] {0} " +
                                 "limit @limit";
            
            _command = new SQLiteCommand();
            _paramFromDate = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateFrom"
            };
            _paramToDate = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTo"
            };
            _paramChatId = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };
            _paramLimit = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@limit"
            };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramLimit);
        }

        public async Task<List<DMessage>> SelectAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount, bool descendingOrder)
        {
            _paramToDate.Value = dateToUtc;
            _paramFromDate.Value = dateFromUtc;
            _paramChatId.Value = chatId;
            _paramLimit.Value = maxCount;
            // CommandText is rewritten on every call, so the direction always follows this call's
            // flag and not the previous one.
            if(descendingOrder)
                _command.CommandText = string.Format(_commandTextFormat, "desc");
            else
                _command.CommandText = string.Format(_commandTextFormat, "asc");
            return await _connectionPool.ExecuteCommandAsync(_command,
                async () =>
                {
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
                });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
