/*
 * Wraps one SQLiteCommand whose parameters are created once and reused each time it is lent from
 * the pool. Callers set values by name and run Command. Disposing hands the command to the owner's
 * callback, which decides whether it goes back to the pool or its SQLite command is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.Database.BimReaders
{
    public class PooledCommand : IDisposable
    {
        private readonly Func<PooledCommand, bool> _isDisposing;
        private readonly SQLiteCommand _command;
        private readonly Dictionary<string, SQLiteParameter> _parameters = new Dictionary<string, SQLiteParameter>();

        public PooledCommand(SQLiteConnection connection, string commandText, IReadOnlyDictionary<string, DbType> parameters, Func<PooledCommand, bool> isDisposing)
        {
            _isDisposing = isDisposing;

            _command = connection.CreateCommand();
            _command.CommandText = commandText;

            foreach (var param in parameters)
            {
                var parameter = new SQLiteParameter(param.Key, param.Value);
                _parameters.Add(param.Key, parameter);
                _command.Parameters.Add(parameter);
            }
        }

        public SQLiteCommand Command => _command;

        public PooledCommand WithCommandValue(string parameterName, object parameterValue)
        {
            // Throws KeyNotFoundException for a name not registered at setup. A parameter not set
            // here keeps whatever value the previous borrower left.
            _parameters[parameterName].Value = parameterValue;
            return this;
        }
        public void Dispose()
        {
            if (_isDisposing.Invoke(this))
                _command.Dispose();
        }

    }
}
