/*
 * Removes the message_person row that links one message to one person. The command is built once,
 * and both of its parameters are overwritten on every UpdateAsync call.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;


namespace Welletec.Pilot.PostgresConnector
{
    public class MessageIsReadStatusUpdater
        : DisposableCommandBase
    {
        private const string COMMAND = "delete from message_person where message_id = @messageId and person_id = @personId";

        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramMessageId;

        public MessageIsReadStatusUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramPersonId = new NpgsqlParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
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

            // When no row matches, nothing is deleted and no error is raised, so repeating the
            // call changes nothing further.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
