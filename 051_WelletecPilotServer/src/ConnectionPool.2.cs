/*
 * Lends SQLite connections from an object pool built on DefaultObjectPool, which receives the
 * factory and a size of 10. Each member acquires a connection, binds it to the caller's command or
 * hands it to the caller's delegate, and releases it in a finally block, so the connection goes
 * back to the pool even when the delegate throws.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server
{
    class ConnectionPool : DefaultObjectPool<SQLiteConnection>, IConnectionPool
    {
        private const int POOL_SIZE = 10;
        public ConnectionPool(Func<SQLiteConnection> connectionFactory)
            : base(connectionFactory, POOL_SIZE)
        {
        }

        /// <summary>
        /// Only the command gets the connection, so func must run the command it closes over. The
        /// result is returned after the connection has been released.
        /// </summary>
        public T ExecuteCommand<T>(SQLiteCommand command, Func<T> func)
        {
            var connection = Acquire();
            try
            {
                command.Connection = connection;
                return func();
            }
            finally
            {
                Release(connection);
            }
        }

        /// <summary>
        /// The connection stays out of the pool until the awaited task completes, not merely until
        /// func hands back a task.
        /// </summary>
        public async Task<T> ExecuteCommandAsync<T>(SQLiteCommand command, Func<Task<T>> func)
        {
            var connection = Acquire();
            try
            {
                command.Connection = connection;
                return await func();
            }
            finally
            {
                Release(connection);
            }
        }

        public void UseConnection(Action<SQLiteConnection> action)
        {
            var connection = Acquire();
            try
            {
                action(connection);
            }
            finally
            {
                Release(connection);
            }
        }

        public async Task UseConnectionAsync(Func<SQLiteConnection, Task> action)
        {
            var connection = Acquire();
            try
            {
                await action(connection);
            }
            finally
            {
                Release(connection);
            }
        }
    }
}
