/*
 * Deletes counters by name through one reused parameter. Every row whose name equals the argument
 * is removed, and a name with no match deletes nothing and raises no error.
 */
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class CounterDeleter: DisposableCommandBase
    {
        private const string COMMAND = "DELETE FROM counters WHERE name = @name";
        private readonly NpgsqlParameter _paramName;

        public CounterDeleter(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramName = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@name" };
            _command.Parameters.Add(_paramName);
        }

        public async Task DeleteAsync(string counterName)
        {
            _paramName.Value = counterName;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
