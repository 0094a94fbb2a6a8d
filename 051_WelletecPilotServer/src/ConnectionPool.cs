/*
 * Lends SQLite connections from an object pool, built by the given factory, to callers for the
 * span of one operation. Each of the four methods acquires a connection and either binds it to a
 * command or hands it to the caller's delegate. It then releases the connection in a finally
 * block, so the connection goes back to the pool even when the delegate throws.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class ConnectionPool : Welletec.Pilot.Core.DefaultObjectPool<SQLiteConnection>, IConnectionPool
    {
        private const int POOL_SIZE = 10;

        public ConnectionPool(Func<SQLiteConnection> connectionFactory) : base(connectionFactory, POOL_SIZE)
        {
        }

        /// <summary>
        /// The delegate does not receive the connection. It must run the command whose Connection
        /// is set here before Release hands the connection back.
        /// </summary>
        public T ExecuteCommand<T>(SQLiteCommand command, Func<T> func)
        {
            var conn = Acquire();
            try
            {
                command.Connection = conn;
                return func.Invoke();
            }
            finally
            {
                Release(conn);
            }
        }

        public async Task<T> ExecuteCommandAsync<T>(SQLiteCommand command, Func<Task<T>> func)
        {
            var connection = Acquire();
            try
            {
                command.Connection = connection;
                // Awaiting inside try keeps the connection out of the pool until the task
                // finishes, not just until it is returned.
                return await func.Invoke();
            }
            finally
            {
                Release(connection);
            }
        }

        public void UseConnection(Action<SQLiteConnection> action)
        {
            var conn = Acquire();
            try
            {
                action.Invoke(conn);
            }
            finally
            {
                Release(conn);
            }
        }

        public async Task UseConnectionAsync(Func<SQLiteConnection, Task> action)
        {
            var connection = Acquire();
            try
            {
                await action.Invoke(connection);
            }
            finally
            {
                Release(connection);
            }
        }
    }
}
