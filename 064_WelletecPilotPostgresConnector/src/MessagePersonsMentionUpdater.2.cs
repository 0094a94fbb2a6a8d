/*
 * Recomputes the is_mention flag of every message_person row of one message in a single UPDATE,
 * using one reusable parameterized command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessagePersonsMentionUpdater : DisposableCommandBase
    {
        /// <summary>
        /// Each row's flag becomes whether its person_id is in the array. With rows for persons 1,
        /// 2 and 3 and mentioned ids {3}, only person 3 gets true; an empty array sets all of them
        /// to false.
        /// </summary>
        const string COMMAND = "update message_person set is_mention = (person_id = any(@mentionedPersonIds)) where message_id = @messageId";
        private readonly NpgsqlParameter _paramMessageId;
        private readonly NpgsqlParameter _paramMentionedPersonIds;

        public MessagePersonsMentionUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramMessageId = new NpgsqlParameter { ParameterName = "@messageId", DbType = System.Data.DbType.Guid };
            _paramMentionedPersonIds = new NpgsqlParameter { ParameterName = "@mentionedPersonIds", NpgsqlDbType = NpgsqlDbType.Array | NpgsqlDbType.Integer };
            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramMentionedPersonIds);
        }

        public async Task UpdateAsync(Guid messageId, IReadOnlyCollection<int> mentionedPersonIds)
        {
            _paramMessageId.Value = messageId;
            // A null collection is sent as an empty int array, so it clears all mentions for the
            // message.
            _paramMentionedPersonIds.Value = mentionedPersonIds?.ToArray() ?? new int[0];

            await _command.ExecuteNonQueryAsync();
        }
    }
}
