/*
 * Adds a subscription row linking one object to one person. The insert command and both parameters
 * are created once and given new values on each UpdateAsync call.
 */
using Welletec.Pilot.Common;
using Npgsql;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class SubscriptionsUpdater : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramObjectId;
        private readonly NpgsqlParameter _paramPersonId;

        public SubscriptionsUpdater(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "INSERT INTO subscriptions (obj_id, person_id) VALUES (@obj_id, @person_id) ",
            };

            _paramObjectId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@obj_id" };
            _paramPersonId = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@person_id" };
            _command.Parameters.Add(_paramObjectId);
            _command.Parameters.Add(_paramPersonId);
        }

        /// <summary>
        /// Despite the name, this always runs an insert. Whether a repeated pair fails or adds a
        /// second row depends on the constraints on the subscriptions table.
        /// </summary>
        public async Task UpdateAsync(Guid objectId, int personId)
        {
            _paramObjectId.Value = objectId;
            _paramPersonId.Value = personId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            // Disposes only the command; the connection stays with the caller.
            _command.Dispose();
        }
    }
}
