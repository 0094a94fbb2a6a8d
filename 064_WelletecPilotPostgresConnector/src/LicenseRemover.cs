/*
 * Deletes one license row from config.licenses by its Guid id, reusing a single command and id
 * parameter across RemoveAsync calls.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class LicenseRemover : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramId;

        public LicenseRemover(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "DELETE FROM config.licenses WHERE id = @id;"
            };

            _paramId = new NpgsqlParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@id"
            };

            _command.Parameters.Add(_paramId);
        }

        public async Task RemoveAsync(Guid id)
        {
            // An id that matches no row deletes nothing and raises no error, since the returned
            // row count is ignored.
            _paramId.Value = id;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
