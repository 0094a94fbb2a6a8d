/*
 * Writes message_person rows for many persons of one message in a single statement. The person ids
 * are sent as an integer array and expanded by unnest into one inserted row each. All rows share
 * the message, chat, unread mark and date, while is_mention is computed per row from a second
 * array. Parameters are built once and only their values change between calls, so calls on one
 * instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessagePersonsUpdater : DisposableCommandBase
    {
        /// <summary>
        /// isSent is always inserted as false, and through excluded.isSent an existing (message_id,
        /// person_id) row also gets isSent set to false. Example: personIds {1,2,3} with mentioned
        /// {2} give three rows with is_mention false, true, false; an empty personIds array inserts
        /// nothing.
        /// </summary>
        const string COMMAND = "insert INTO message_person (message_id, person_id, chat_id, mark_as_unread, date, isSent, is_mention) select " +
            "@messageId, person_id, @chatId, @markAsUnread, @date, false, person_id = any(@mentionedPersonIds) from unnest(@personIds) as person_id " +
            "on conflict (message_id, person_id) do update set chat_id = excluded.chat_id, mark_as_unread = excluded.mark_as_unread, " +
            "date = excluded.date, isSent = excluded.isSent, is_mention = excluded.is_mention;";
        private readonly NpgsqlParameter _paramPersonIds;
        private readonly NpgsqlParameter _paramMessageId;
        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramMarkAsUnread;
        private readonly NpgsqlParameter _paramDate;
        private readonly NpgsqlParameter _paramMentionedPersonIds;

        public MessagePersonsUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramPersonIds = new NpgsqlParameter { ParameterName = "@personIds", NpgsqlDbType = NpgsqlDbType.Array | NpgsqlDbType.Integer};
            _paramMessageId = new NpgsqlParameter { ParameterName = "@messageId", DbType = System.Data.DbType.Guid };
            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = System.Data.DbType.Guid };
            _paramMarkAsUnread = new NpgsqlParameter { ParameterName = "@markAsUnread", DbType = System.Data.DbType.Boolean };
            _paramDate = new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.TimestampTz, ParameterName = "@date" };
            _paramMentionedPersonIds = new NpgsqlParameter { ParameterName = "@mentionedPersonIds", NpgsqlDbType = NpgsqlDbType.Array | NpgsqlDbType.Integer};
            _command.Parameters.Add(_paramPersonIds);
            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramMarkAsUnread);
            _command.Parameters.Add(_paramDate);
            _command.Parameters.Add(_paramMentionedPersonIds);
        }

        public async Task UpdateAsync(IReadOnlyCollection<int> personIds, Guid messageId, Guid chatId, bool markAsUnread, DateTime dateTime, IReadOnlyCollection<int> mentionedPersonIds)
        {
            // personIds must not be null, because ToArray on null throws ArgumentNullException.
            _paramPersonIds.Value = personIds.ToArray();
            _paramMessageId.Value = messageId;
            _paramChatId.Value = chatId;
            _paramMarkAsUnread.Value = markAsUnread;
            _paramDate.Value = dateTime;
            // Null mentions become an empty array, which marks every row as not mentioned.
            _paramMentionedPersonIds.Value = mentionedPersonIds?.ToArray() ?? new int[0];

            await _command.ExecuteNonQueryAsync();
        }
    }
}
