/*
 * Writes the per-person rows of one message for many persons in one statement. unnest turns the id
 * array into one row per id; all rows share the message, chat, unread mark and date, and
 * is_mention is computed per person from a second array. Existing rows for the same message and
 * person are overwritten, including resetting isSent to false. The constructor prepares six reused
 * parameters, and UpdateAsync binds them and executes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessagePersonsUpdater : DisposableCommandBase
    {
        /// <summary>
        /// Example: personIds [1,2,3] with mentionedPersonIds [2] writes three rows with is_mention
        /// false, true, false. A person id repeated in personIds would make the conflict branch hit
        /// the same row twice in one command, which PostgreSQL rejects, so the ids must be
        /// distinct.
        /// </summary>
        private const string COMMAND = "insert INTO message_person (message_id, person_id, chat_id, mark_as_unread, date, isSent, is_mention) " +
                                        "select @messageId, person_id, @chatId, @markAsUnread, @date, false, person_id = any(@mentionedPersonIds) " +
                                        "from unnest(@personIds) as person_id " +
                                        "on conflict (message_id, person_id) do update set " +
                                        "chat_id = excluded.chat_id, " +
                                        "mark_as_unread = excluded.mark_as_unread, " +
                                        "date = excluded.date, " +
                                        "isSent = excluded.isSent, " +
                                        "is_mention = excluded.is_mention;";

        private readonly NpgsqlParameter _paramPersonIds;
        private readonly NpgsqlParameter _paramMessageId;
        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramMarkAsUnread;
        private readonly NpgsqlParameter _paramDate;
        private readonly NpgsqlParameter _paramMentionedPersonIds;

        public MessagePersonsUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramPersonIds = new NpgsqlParameter { ParameterName = "@personIds", NpgsqlDbType = NpgsqlDbType.Integer | NpgsqlDbType.Array };
            _paramMessageId = new NpgsqlParameter { ParameterName = "@messageId", DbType = DbType.Guid };
            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = DbType.Guid };
            _paramMarkAsUnread = new NpgsqlParameter { ParameterName = "@markAsUnread", DbType = DbType.Boolean };
            _paramDate = new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.TimestampTz, ParameterName = "@date" };
            _paramMentionedPersonIds = new NpgsqlParameter { ParameterName = "@mentionedPersonIds", NpgsqlDbType = NpgsqlDbType.Integer | NpgsqlDbType.Array };
            _command.Parameters.Add(_paramPersonIds);
            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramMarkAsUnread);
            _command.Parameters.Add(_paramDate);
            _command.Parameters.Add(_paramMentionedPersonIds);
        }

        public async Task UpdateAsync(IReadOnlyCollection<int> personIds, Guid messageId, Guid chatId, bool markAsUnread, DateTime dateTime, IReadOnlyCollection<int> mentionedPersonIds)
        {
            // personIds is required: ToArray on null throws before the command runs. An empty
            // collection simply yields no rows.
            _paramPersonIds.Value = personIds.ToArray();
            _paramMessageId.Value = messageId;
            _paramChatId.Value = chatId;
            _paramMarkAsUnread.Value = markAsUnread;
            _paramDate.Value = dateTime;
            // Null mentions become an empty array so that every row gets is_mention false.
            // Comparing with any over a NULL array would give NULL instead.
            _paramMentionedPersonIds.Value = mentionedPersonIds?.ToArray() ?? Array.Empty<int>();

            await _command.ExecuteNonQueryAsync();
        }
    }
}
