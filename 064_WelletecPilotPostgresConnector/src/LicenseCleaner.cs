/*
 * Deletes every row from config.licenses with one prepared command; the affected row count is
 * discarded.
 */
using System;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class LicenseCleaner : IDisposable
    {
        private readonly NpgsqlCommand _command;

        public LicenseCleaner(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "DELETE FROM config.licenses"
            };
        }

        public async Task CleanAsync()
        {
            // An already empty table is not an error; the delete simply affects no rows.
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
