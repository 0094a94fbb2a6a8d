/*
 * Recomputes the mention flag for every recipient row of one message in a single UPDATE. Rows
 * whose person is in the given list become true and all others become false. No rows are inserted,
 * so only persons already present for the message are affected.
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
    public class MessagePersonsMentionUpdater : DisposableCommandBase
    {
        private const string COMMAND = "update message_person " +
                                        "set is_mention = (person_id = any(@mentionedPersonIds)) " +
                                        "where message_id = @messageId";

        private readonly NpgsqlParameter _paramMessageId;
        private readonly NpgsqlParameter _paramMentionedPersonIds;

        public MessagePersonsMentionUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramMessageId = new NpgsqlParameter { ParameterName = "@messageId", DbType = DbType.Guid };
            _paramMentionedPersonIds = new NpgsqlParameter { ParameterName = "@mentionedPersonIds", NpgsqlDbType = NpgsqlDbType.Integer | NpgsqlDbType.Array };
            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramMentionedPersonIds);
        }

        public async Task UpdateAsync(Guid messageId, IReadOnlyCollection<int> mentionedPersonIds)
        {
            _paramMessageId.Value = messageId;
            // A null list becomes an empty array. Since person_id = any of an empty array is
            // false, null or empty input clears the mention flag on every row of the message.
            _paramMentionedPersonIds.Value = mentionedPersonIds?.ToArray() ?? Array.Empty<int>();

            await _command.ExecuteNonQueryAsync();
        }
    }
}
