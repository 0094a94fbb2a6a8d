/*
 * Deletes every row of the counters table whose name equals the given counter name, reusing one
 * parameterized command per instance. If no row matches, the command affects nothing and no error
 * is raised by the statement itself.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class CounterDeleter : DisposableCommandBase
    {
        const string COMMAND = "DELETE FROM counters WHERE name = @name";
        private readonly NpgsqlParameter _paramName;

        public CounterDeleter(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramName = new NpgsqlParameter { DbType = System.Data.DbType.String, ParameterName = "@name" };
            _command.Parameters.Add(_paramName);
        }

        public async Task DeleteAsync(string counterName)
        {
            _paramName.Value = counterName;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
