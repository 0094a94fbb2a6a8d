/*
 * Builds a LockDatabaseCommand bound to the given Npgsql connection, exposed through the factory
 * interface.
 */
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class LockDatabaseCommandFactory : ILockDatabaseCommandFactory
    {
        public LockDatabaseCommand CreateCommand(NpgsqlConnection connection)
        {
            return new LockDatabaseCommand(connection);
        }
    }
}
