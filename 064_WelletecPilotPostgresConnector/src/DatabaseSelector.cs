/*
 * Lists the name of every database recorded in pg_catalog.pg_database on the server, including
 * template and system databases.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class DatabaseSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;

        public DatabaseSelector(NpgsqlConnection serverConnection)
        {
            _command = new NpgsqlCommand { Connection = serverConnection };
        }

        public async Task<IReadOnlyList<string>> SelectAsync()
        {
            _command.CommandText = "SELECT datname FROM pg_catalog.pg_database";
            await using var reader = await _command.ExecuteReaderAsync();

            var result = new List<string>();
            // The reader is drained fully into a list before returning, so the result stays usable
            // after the reader is disposed at the end of the method.
            while (await reader.ReadAsync())
            {
                result.Add(reader.GetString(0));
            }
            return result;
        }
        
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
