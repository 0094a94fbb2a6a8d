/*
 * Upserts one per-person state row for a message in message_person, covering the chat, the unread
 * mark, a timestamp and the sent flag. The constructor registers six parameters on the inherited
 * command once, and UpdateAsync sets all of them from its arguments and executes. One instance can
 * serve many rows, but only one call at a time.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessagePersonUpdater : DisposableCommandBase
    {
        const string COMMAND = "insert INTO message_person (message_id, person_id, chat_id, mark_as_unread, date, isSent) VALUES " +
            "(@messageId, @personId, @chatId, @markAsUnread, @date, @is_sent) " +
            " on conflict (message_id, person_id) do update set chat_id = excluded.chat_id, mark_as_unread = excluded.mark_as_unread, date = excluded.date, isSent = excluded.isSent;";

        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramMessageId;
        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramMarkAsUnread;
        private readonly NpgsqlParameter _paramDate;
        private readonly NpgsqlParameter _paramIsSent;

        public MessagePersonUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramPersonId = new NpgsqlParameter { ParameterName = "@personId", DbType = System.Data.DbType.Int32  };
            _paramMessageId = new NpgsqlParameter { ParameterName = "@messageId", DbType = System.Data.DbType.Guid };
            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = System.Data.DbType.Guid };
            _paramMarkAsUnread = new NpgsqlParameter { ParameterName = "@markAsUnread", DbType = System.Data.DbType.Boolean };
            // The date parameter uses NpgsqlDbType.TimestampTz rather than a DbType, so the value
            // is sent as a timestamp with time zone.
            _paramDate = new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.TimestampTz, ParameterName = "@date" };
            _paramIsSent = new NpgsqlParameter { DbType = System.Data.DbType.Boolean, ParameterName = "@is_sent" };
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramMarkAsUnread);
            _command.Parameters.Add(_paramDate);
            _command.Parameters.Add(_paramIsSent);
        }

        /// <summary>
        /// isSent defaults to false, so a caller that omits it also resets isSent to false on an
        /// existing row.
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
