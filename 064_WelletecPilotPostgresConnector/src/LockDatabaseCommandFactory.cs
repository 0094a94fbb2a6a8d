/*
 * Creates a new LockDatabaseCommand on every call, bound to whatever Npgsql connection the caller
 * passes in and still owns.
 */
using Npgsql;

namespace Welletec.Pilot.PostgresConnector;

public class LockDatabaseCommandFactory : ILockDatabaseCommandFactory
{
    public LockDatabaseCommand CreateCommand(NpgsqlConnection connection)
    {
        return new LockDatabaseCommand(connection);
    }
}
