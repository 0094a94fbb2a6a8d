/*
 * Removes the subscription row for one object and person pair. The command and its two parameters
 * are built once and reused on every DeleteAsync call.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class SubscriptionsDeletor : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramObjectId;
        private readonly NpgsqlParameter _paramPersonId;

        public SubscriptionsDeletor(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "DELETE FROM subscriptions WHERE obj_id = @obj_id AND person_id = @person_id"
            };

            _paramObjectId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@obj_id" };
            _paramPersonId = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@person_id" };
            _command.Parameters.Add(_paramObjectId);
            _command.Parameters.Add(_paramPersonId);
        }

        public async Task DeleteAsync(Guid objectId, int personId)
        {
            _paramObjectId.Value = objectId;
            _paramPersonId.Value = personId;
            // The affected-row count is discarded, so deleting a subscription that does not exist
            // finishes without error.
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            // Disposes only the command; the connection stays with the caller.
            _command.Dispose();
        }
    }
}
