/*
 * Two base classes each own one SQLite command and dispose only that command, not the connection
 * or pool. DisposableCommandBase binds its command to a connection the caller gives it.
 * DisposableCommandQuery creates a command with no connection and keeps the pool, so subclasses
 * can run the command through IConnectionPool.ExecuteCommandAsync. Subclasses add their parameters
 * to _command in their constructors.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Server
{
    public abstract class DisposableCommandBase : IDisposable
    {
        protected SQLiteCommand _command;

        protected DisposableCommandBase(SQLiteConnection connection, string command)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = command,
                CommandType = CommandType.Text,
            };
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    public abstract class DisposableCommandQuery : IDisposable
    {
        protected SQLiteCommand _command;
        protected readonly IConnectionPool _connectionPool;

        protected DisposableCommandQuery(IConnectionPool connectionPool, string command)
        {
            _connectionPool = connectionPool;
            // No connection is set here, so a subclass runs this command by handing it to the pool
            // with a callback.
            _command = new SQLiteCommand()
            {
                CommandText = command,
            };
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
