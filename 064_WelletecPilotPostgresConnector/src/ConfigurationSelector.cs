/*
 * Reads one settings document from config.settings and returns it as a string. The row is found by
 * the integer value of a SettingsKind. The command and its id parameter are built once, and
 * SelectAsync sets the parameter before each query.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class ConfigurationSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramId;

        public ConfigurationSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "SELECT data FROM config.settings WHERE id = @id"
            };

            _paramId = new NpgsqlParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@id"
            };

            _command.Parameters.Add(_paramId);
        }

        public async Task<string> SelectAsync(SettingsKind kind)
        {
            _paramId.Value = (int)kind;
            await using var reader = await _command.ExecuteReaderAsync();

            // A kind with no stored row yields null rather than an exception.
            if (!await reader.ReadAsync())
                return null;

            // Only the first row is read; the ON CONFLICT (id) upsert in ConfigurationUpdater
            // keeps one row per id.
            return reader["data"].ToString();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
