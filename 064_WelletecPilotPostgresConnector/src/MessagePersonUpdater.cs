/*
 * Upserts the per-person state of one message, keyed by message and person, storing chat, unread
 * mark, date and sent flag. The constructor prepares six reused parameters; UpdateAsync binds its
 * arguments and executes. Unlike the batch statement in MessagePersonsUpdater, this one never
 * touches is_mention. An update keeps the row's existing mention flag, and a new row leaves that
 * column to the table's definition.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessagePersonUpdater : DisposableCommandBase
    {
        private const string COMMAND = "insert INTO message_person (message_id, person_id, chat_id, mark_as_unread, date, isSent) " +
                                        "VALUES (@messageId, @personId, @chatId, @markAsUnread, @date, @is_sent) " +
                                        " on conflict (message_id, person_id) do update set " +
                                        "chat_id = excluded.chat_id, " +
                                        "mark_as_unread = excluded.mark_as_unread, " +
                                        "date = excluded.date, " +
                                        "isSent = excluded.isSent;";

        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramMessageId;
        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramMarkAsUnread;
        private readonly NpgsqlParameter _paramDate;
        private readonly NpgsqlParameter _paramIsSent;

        public MessagePersonUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramPersonId = new NpgsqlParameter { ParameterName = "@personId", DbType = DbType.Int32 };
            _paramMessageId = new NpgsqlParameter { ParameterName = "@messageId", DbType = DbType.Guid };
            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = DbType.Guid };
            _paramMarkAsUnread = new NpgsqlParameter { ParameterName = "@markAsUnread", DbType = DbType.Boolean };
            // The date is typed through NpgsqlDbType rather than DbType, so it is sent as
            // timestamp with time zone.
            _paramDate = new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.TimestampTz, ParameterName = "@date" };
            _paramIsSent = new NpgsqlParameter { DbType = DbType.Boolean, ParameterName = "@is_sent" };
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramMarkAsUnread);
            _command.Parameters.Add(_paramDate);
            _command.Parameters.Add(_paramIsSent);
        }

        /// <summary>
        /// isSent defaults to false. A caller that omits it therefore also resets isSent to false
        /// on an existing row, because the conflict branch copies it unconditionally.
        /// </summary>
        public async Task UpdateAsync(int personId, Guid messageId, Guid chatId, bool markAsUnread, DateTime dateTime, bool isSent = false)
        {
            _paramPersonId.Value = personId;
            _paramMessageId.Value = messageId;
            _paramChatId.Value = chatId;
            _paramMarkAsUnread.Value = markAsUnread;
            _paramDate.Value = dateTime;
            _paramIsSent.Value = isSent;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
