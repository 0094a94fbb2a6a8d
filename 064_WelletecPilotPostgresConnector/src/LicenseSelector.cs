/*
 * Reads every license row into a list of string pairs, with data first and description second. The
 * rows come in whatever order the unordered SELECT returns them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class LicenseSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;

        public LicenseSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "SELECT data, description FROM config.licenses"
            };
        }

        public async Task<List<(string, string)>> SelectAsync()
        {
            var result = new List<(string, string)>();

            await using var reader = await _command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                // Both columns are read by name rather than position, so reordering the SELECT
                // list does not change which tuple item receives which value.
                var description = reader["description"].ToString();
                result.Add((reader["data"].ToString(), description));
            }

            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
