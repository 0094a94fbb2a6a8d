/*
 * Presents one SQLite connection through the same IConnectionPool interface as the pooled version,
 * so code written against a pool can run on a single connection. Every operation, and disposal,
 * runs under one AsyncLock, so callers of these methods take turns with the connection.
 */
using System;
using System.Data.SQLite;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;

namespace Welletec.Pilot.Server
{
    public static class ConnectionPoolExtensions
    {
        public static IConnectionPool AsConnectionPool(this SQLiteConnection connection)
        {
            return new SingleConnectionPool(connection);
        }
    }

    internal class SingleConnectionPool : IConnectionPool
    {
        private readonly SQLiteConnection _connection;
        private readonly AsyncLock _lock = new AsyncLock();

        public SingleConnectionPool(SQLiteConnection connection)
        {
            // A null connection fails here rather than on first use.
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public void Dispose()
        {
            // Taking the lock first makes disposal wait for any operation that currently holds the
            // connection.
            using (_lock.Lock())
                _connection.Dispose();
        }

        public T ExecuteCommand<T>(SQLiteCommand command, Func<T> func)
        {
            using (_lock.Lock())
            {
                command.Connection = _connection;
                return func.Invoke();
            }
        }

        public async Task<T> ExecuteCommandAsync<T>(SQLiteCommand command, Func<Task<T>> func)
        {
            // The lock stays held across the awaited delegate, so a long async command holds up
            // every other caller, sync or async, until it completes.
            using (await _lock.LockAsync())
            {
                command.Connection = _connection;
                return await func.Invoke();
            }
        }

        public void UseConnection(Action<SQLiteConnection> action)
        {
            using (_lock.Lock())
                action.Invoke(_connection);
        }

        public async Task UseConnectionAsync(Func<SQLiteConnection, Task> action)
        {
            using (await _lock.LockAsync())
                await action.Invoke(_connection);
        }
    }
}
