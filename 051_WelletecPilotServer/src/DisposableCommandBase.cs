/*
 * Two abstract bases each own one SQLiteCommand and dispose it along with themselves; subclasses
 * add parameters and execute the command.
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
            // Bound to the caller's connection up front, so subclasses execute directly on it.
            _command = new SQLiteCommand(connection) { CommandText = command, CommandType = CommandType.Text };
        }

        public void Dispose() => _command.Dispose();
    }

    public abstract class DisposableCommandQuery : IDisposable
    {
        protected SQLiteCommand _command;
        protected readonly IConnectionPool _connectionPool;


        protected DisposableCommandQuery(IConnectionPool connectionPool, string command)
        {
            _connectionPool = connectionPool;
            // Created without a connection; subclasses hand it to the pool's ExecuteCommandAsync
            // rather than executing it here.
            _command = new SQLiteCommand { CommandText = command };
        }

        public void Dispose() => _command.Dispose();
    }
}
