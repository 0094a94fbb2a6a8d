/*
 * Takes a PostgreSQL transaction-level advisory lock keyed by a 64-bit id, waiting until the
 * server grants it; the lock is held until the surrounding transaction ends.
 */
using Npgsql;
using System;
using System.Threading.Tasks;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class AdvisoryLockCommand : DisposableCommandBase
    {
        private const string COMMAND = "SELECT pg_advisory_xact_lock (@lock_id)";

        public AdvisoryLockCommand(NpgsqlConnection connection) : base(connection, COMMAND) { }

        public async Task TryAcquireAdvisoryLockAsync(long id)
        {
            // Zero turns off the command timeout, so the call blocks for as long as another holder
            // keeps the lock.
            _command.CommandTimeout = 0;
            _command.Parameters.AddWithValue("@lock_id", NpgsqlDbType.Bigint, id);
            await _command.ExecuteNonQueryAsync();
        }
    }
}
