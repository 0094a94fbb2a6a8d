/*
 * Holds one SQL statement with its named, typed parameters and hands out reusable PooledCommand
 * objects for it from a pool created with size 3, which builds them through CreatePooledCommand.
 * The constructor runs the setup callback against the explicit ICommandSetup methods, so text and
 * parameters are set before any command is built.
 */
using System;
using System.Data.SQLite;
using System.Data;
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.BimUtils.Database.BimReaders
{
    public class BimDatabaseAdapterCommand: ICommandSetup, IDisposable
    {
        private SQLiteConnection _connection;
        private string _commandText;
        private readonly Pool<PooledCommand> _commandPool;
        private readonly Dictionary<string, DbType> _commandParameters = new Dictionary<string, DbType>();
        private bool _isDisposing;

        public BimDatabaseAdapterCommand(SQLiteConnection connection, Action<ICommandSetup> setup)
        {
            _connection = connection;
            _commandPool = new Pool<PooledCommand>(3, CreatePooledCommand, LoadingMode.Lazy, AccessMode.FIFO);
            setup.Invoke(this);
        }

        public PooledCommand AcquireCommand()
        {
            return _commandPool.Acquire();
        }

        private PooledCommand CreatePooledCommand(Pool<PooledCommand> pool)
        {
            // While this object is live, the release callback returns the command to the pool and
            // answers false. After Dispose it skips the pool and answers true, which makes
            // PooledCommand dispose its SQLite command.
            return new PooledCommand(_connection, _commandText, _commandParameters, c =>
            {
                if (!_isDisposing)
                    _commandPool.Release(c);
                return _isDisposing;
            });
        }

        ICommandSetup ICommandSetup.WithCommandParameter(string parameterName, DbType parameterType)
        {
            // Dictionary.Add throws ArgumentException on a repeated parameter name.
            _commandParameters.Add(parameterName, parameterType);
            return this;
        }

        ICommandSetup ICommandSetup.WithCommandText(string command)
        {
            _commandText = command;
            return this;
        }

        public void Dispose()
        {
            if (_isDisposing)
                return;
            // The flag is set before the pool is disposed, so commands released afterwards are not
            // put back into it.
            _isDisposing = true;

            _commandPool.Dispose();
            _connection = null;
        }
    }
}
