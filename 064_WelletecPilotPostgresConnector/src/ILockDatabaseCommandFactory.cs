/*
 * Builds a LockDatabaseCommand bound to the connection the caller supplies.
 */
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public interface ILockDatabaseCommandFactory
    {
        LockDatabaseCommand CreateCommand(NpgsqlConnection connection);
    }
}
