/*
 * Sets isSent to true on the message_person row for one message and one person. The command is
 * built once, and both parameter values are replaced on every UpdateAsync call.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessageIsSentStatusUpdater
        : DisposableCommandBase
    {
        private const string COMMAND = "update message_person set isSent = true where message_id = @messageId and person_id = @personId";

        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramMessageId;

        public MessageIsSentStatusUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramPersonId = new NpgsqlParameter
            {
                ParameterName = "@personId",
                DbType = DbType.Int32
            };

            _paramMessageId = new NpgsqlParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@messageId"
            };

            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramMessageId);
        }

        public async Task UpdateAsync(int personId, Guid messageId)
        {
            _paramPersonId.Value = personId;
            _paramMessageId.Value = messageId;
            // A missing row updates nothing and raises no error, and a row already marked sent
            // stays true, so the call can be repeated.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
