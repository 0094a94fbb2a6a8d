/*
 * Deletes or marks as sent all of one person's message_person rows dated before a cutoff, using
 * one command that carries two statements.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessageAllIsSentStatusUpdater
        : DisposableCommandBase
    {
        private const string COMMAND =
        "DELETE FROM message_person " +
        "WHERE person_id = @personId " +
        "AND date < @dateTo " +
        "AND mark_as_unread = false; " +
        "UPDATE message_person SET isSent = true " +
        "WHERE person_id = @personId " +
        "AND date < @dateTo " +
        "AND isSent = false;";

        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramDateTo;

        public MessageAllIsSentStatusUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramPersonId = new NpgsqlParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
            };

            _command.Parameters.Add(_paramPersonId);

            _paramDateTo = new NpgsqlParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTo"
            };

            _command.Parameters.Add(_paramDateTo);
        }

        public async Task UpdateAsync(int personId, DateTime dateTimeTo)
        {
            _paramDateTo.Value = dateTimeTo;
            _paramPersonId.Value = personId;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
