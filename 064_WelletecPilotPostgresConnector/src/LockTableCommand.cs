/*
 * Takes an EXCLUSIVE lock on one table. The name is formatted into the SQL exactly as given, so
 * the caller supplies any quoting or schema prefix.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class LockTableCommand : DisposableCommandBase
    {
        private const string COMMAND = @"lock table {0} IN EXCLUSIVE MODE";

        public LockTableCommand(NpgsqlConnection connection, string tableName)
            : base(connection, string.Format(COMMAND, tableName))
        {
        }

        public async Task LockTableAsync()
        {
            // The lock lasts until the enclosing transaction ends.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
