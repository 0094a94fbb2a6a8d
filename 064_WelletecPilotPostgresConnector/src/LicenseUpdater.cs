/*
 * Upserts a license into config.licenses. UpdateAsync sets the Guid id, the data and the file
 * name, which is stored as the description. It then runs one insert-or-update command that is
 * reused across calls.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class LicenseUpdater : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramData;
        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramName;

        public LicenseUpdater(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "INSERT INTO config.licenses (id, data, description) VALUES (@id, @data, @name) ON CONFLICT (id) DO UPDATE SET id = excluded.id, data = @data"
            };

            _paramId = new NpgsqlParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@id"
            };

            _paramData = new NpgsqlParameter
            {
                DbType = DbType.String,
                ParameterName = "@data"
            };

            _paramName = new NpgsqlParameter
            {
                DbType = DbType.String,
                ParameterName = "@name"
            };

            // Parameters are bound by their names, so the order they are added in need not follow
            // the order of placeholders in the SQL text.
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramName);
        }

        public async Task UpdateAsync(byte[] config, Guid id, string fileName)
        {
            _paramId.Value = id;
            _paramData.Value = config;
            _paramName.Value = fileName;

            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
