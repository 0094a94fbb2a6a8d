/*
 * Replaces the stored password value of one person, given by integer id, with a supplied hash
 * through a reusable UPDATE. Any failure is rethrown as an NpgsqlException whose message carries
 * only the person id.
 */
using System;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class PersonPasswordUpdater : DisposableCommandBase
    {
        private const string COMMAND = "UPDATE people SET password = @password WHERE id = @id";
        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramPassword;

        public PersonPasswordUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter {NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Integer, ParameterName = "@id"};
            _paramPassword = new NpgsqlParameter {DbType = System.Data.DbType.String, ParameterName = "@password"};
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramPassword);
        }

        /// <summary>
        /// The hash is stored exactly as given, so hashing must happen before this call. An id with
        /// no row changes nothing.
        /// </summary>
        public async Task UpdateAsync(int personId, string hash)
        {
            try
            {
                _paramId.Value = personId;
                _paramPassword.Value = hash;
                await _command.ExecuteNonQueryAsync();
            }
            catch (Exception e)
            {
                throw new NpgsqlException($"Error while updating person password hash. Person ID: {personId}", e);
            }
        }
    }
}
