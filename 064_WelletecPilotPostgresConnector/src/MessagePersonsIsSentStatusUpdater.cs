/*
 * Marks one message as sent for a whole set of people in a single UPDATE, matching person_id
 * against an integer array parameter with any().
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessagePersonsIsSentStatusUpdater
        : DisposableCommandBase
    {
        private const string COMMAND = "update message_person set isSent = true where message_id = @messageId and person_id = any(@personIds)";

        private readonly NpgsqlParameter _paramPersonIds;
        private readonly NpgsqlParameter _paramMessageId;

        public MessagePersonsIsSentStatusUpdater(Npgsql.NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramPersonIds = new Npgsql.NpgsqlParameter
            {
                ParameterName = "@personIds",
                NpgsqlDbType = NpgsqlDbType.Array | NpgsqlDbType.Integer
            };

            _paramMessageId = new Npgsql.NpgsqlParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@messageId"
            };

            _command.Parameters.Add(_paramPersonIds);
            _command.Parameters.Add(_paramMessageId);
        }

        public async Task UpdateAsync(IReadOnlyCollection<int> personIds, Guid messageId)
        {
            // ToArray copies the ids at call time. An empty collection makes any() match nothing,
            // so no row changes, and a null collection throws from ToArray. Example: ids {4, 7}
            // update only the rows of those two people for this message.
            _paramPersonIds.Value = personIds.ToArray();
            _paramMessageId.Value = messageId;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
