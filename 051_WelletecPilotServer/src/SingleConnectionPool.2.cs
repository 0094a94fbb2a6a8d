/*
 * Gives a single SQLite connection the IConnectionPool interface, so code written against a pool
 * can work with one connection. Every member enters _lock before touching the connection, so
 * callers take turns. The async members await the lock and hold it until the caller's task has
 * finished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using System.Data.SQLite;

namespace Welletec.Pilot.Server
{
    public static class ConnectionPoolExtensions
    {
        /// <summary>
        /// Each call wraps the connection in a new SingleConnectionPool, and separate wrappers do
        /// not share a lock.
        /// </summary>
        public static IConnectionPool AsConnectionPool(this SQLiteConnection connection)
        {
            return new SingleConnectionPool(connection);
        }
    }
    class SingleConnectionPool : IConnectionPool
    {
        private readonly SQLiteConnection _connection;
        private readonly AsyncLock _lock = new AsyncLock();

        public SingleConnectionPool(SQLiteConnection connection)
        {
            // A null connection is rejected here, so later members never check for it.
            _connection = connection ?? throw new ArgumentNullException("connection");
        }

        #region IConnectionPool

        /// <summary>
        /// Taking the lock first means the connection is not disposed while another member is still
        /// using it. Disposing the wrapper also disposes the connection it was given.
        /// </summary>
        public void Dispose()
        {
            using (_lock.Lock())
            {
                _connection.Dispose();
            }
        }

        public T ExecuteCommand<T>(SQLiteCommand command, Func<T> func)
        {
            using (_lock.Lock())
            {
                // The command is bound inside the lock because every command shares this one
                // connection.
                command.Connection = _connection;
                return func();
            }
        }

        public async Task<T> ExecuteCommandAsync<T>(SQLiteCommand command, Func<Task<T>> func)
        {
            using (await _lock.LockAsync())
            {
                command.Connection = _connection;
                return await func();
            }
        }

        public void UseConnection(Action<SQLiteConnection> action)
        {
            using (_lock.Lock())
            {
                action(_connection);
            }
        }

        public async Task UseConnectionAsync(Func<SQLiteConnection, Task> action)
        {
            using (await _lock.LockAsync())
            {
                await action(_connection);
            }
        }

        #endregion
    }
}
