/*
 * Reads messages of a chat in two ways: the earliest message a person still has a message_person
 * row for, and a page of readable messages with attachments inside a time window. Both classes
 * keep one connectionless command with field parameters, write the values per call and run it
 * through the connection pool. The reading delegate maps each row with MessageSelector.GetMessage
 * and then sets Id from the id column. MessagesWithAttachmentsSelector also rewrites the command
 * text on each call to choose the sort direction.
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

    /// <summary>
    /// Finds the oldest message in a chat for which the person still has a message_person row.
    /// </summary>
    internal class LastUnreadMessageSelector : IDisposable
    {
        readonly IConnectionPool _connectionPool;
        readonly SQLiteCommand _command;
        readonly SQLiteParameter _paramChatId;
        readonly SQLiteParameter _paramPersonId;

        public LastUnreadMessageSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Ascending order with limit 1 picks the earliest server time. Example: rows at 09:00
            // and 10:00 remain for the person, so the 09:00 message is returned. Once
            // MessageIsReadStatusUpdater deletes that row, the 10:00 message is returned next.
            _command = new SQLiteCommand()
            {
                CommandText =
                "select messages.* " +
                "from messages " +
                "inner join " +
                "     message_person on " +
                "     message_person.[message_id] = messages.id " +
                "where " +
                "     messages.[chat_id] = @chatId and " +
                "     message_person.[person_id] = @personId " +
                "order by " +
                "     messages.[date_time_server_utc] asc " +
                "limit 1"
            };
            _paramChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@chatId" };
            _paramPersonId = new SQLiteParameter(DbType.Int32) { ParameterName = "@personId" };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);

        }

        public async Task<DMessage> ExecuteAsync(Guid chatId, int personId)
        {
            _paramPersonId.Value = personId;
            _paramChatId.Value = chatId;

            return await _connectionPool.ExecuteCommandAsync(_command,
                async () =>
                {
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        // Null when the person has no message_person rows left in this chat.
                        if (!(await reader.ReadAsync()))
                            return null;
                        var message = MessageSelector.GetMessage(reader);
                        message.Id = (Guid)reader["id"];
                        return message;
                    }
                }
                )
                ;

        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }


    internal class MessagesWithAttachmentsSelector : IDisposable
    {
        readonly IConnectionPool _connectionPool;
        readonly SQLiteCommand _command;
        readonly string _commandTextFormat;

        readonly SQLiteParameter _paramChatId;
        readonly SQLiteParameter _paramFromDate;
        readonly SQLiteParameter _paramToDate;
        readonly SQLiteParameter _paramLimit;

        public MessagesWithAttachmentsSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;


            // Built once. The readable message types are inlined as integer literals joined with
            // or, and the attachment relation type is a literal too. The only placeholder left is
            // {0} for the sort direction, which SQL cannot take as a bound parameter. distinct
            // keeps a message with several attachment relations from appearing once per relation.
            _commandTextFormat =
                "select distinct messages.* from [messages] " +
                "inner join [relations] on [messages].id = [relations].message_id " +
                "where " +
                "[messages].chat_id = @chatId and ( " +
                string.Join(" or ", Constants.ReadableMessageTypes.Select(x =>$"messages.[type] = {(int)x} ")) + ") " +
                "and [date_time_server_utc] > @dateFrom and [date_time_server_utc] <= @dateTo and " +
                $"relations.type = {(int)ChatRelationType.Attach} " +
                "order by " +
                "[date_time_server_utc] {0} limit @limit";


            // No command text yet; SelectAsync sets it on every call before execution.
            _command = new SQLiteCommand();
            _paramFromDate = new SQLiteParameter()
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateFrom"
            };
            _paramToDate = new SQLiteParameter()
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTo"
            };
            _paramChatId = new SQLiteParameter()
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };
            _paramLimit = new SQLiteParameter()
            {
                DbType = DbType.Int32,
                ParameterName = "@limit"
            };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramLimit);
        }

        /// <summary>
        /// The window is open at the start and closed at the end: dateFromUtc &lt; time &lt;=
        /// dateToUtc. Example: descendingOrder true with maxCount 20 returns the newest 20 matching
        /// messages in the window; false returns the oldest 20.
        /// </summary>
        public async Task<List<DMessage>> SelectAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount, bool descendingOrder)
        {
            _paramToDate.Value = dateToUtc;
            _paramFromDate.Value = dateFromUtc;
            _paramChatId.Value = chatId;
            _paramLimit.Value = maxCount;
            if (descendingOrder)
                _command.CommandText = string.Format(_commandTextFormat, "desc");
            else
                _command.CommandText = string.Format(_commandTextFormat, "asc");

            return await _connectionPool.ExecuteCommandAsync(_command,
                async () =>
                {
                    List<DMessage> list = new();
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                        {
                            DMessage message = MessageSelector.GetMessage(reader);
                            message.Id = (Guid)reader["id"];
                            list.Add(message);
                        }
                    }
                    return list;
                }
                )
                ;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
