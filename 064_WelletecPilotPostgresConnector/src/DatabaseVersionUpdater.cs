/*
 * Sets the version column of the databaseid row keyed 0. The key is written into the SQL text, so
 * only the version is a parameter.
 */
using System.Data;
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class DatabaseVersionUpdater : DisposableCommandBase
    {
        private readonly NpgsqlParameter _paramVersion;
        private const string COMMAND = @"UPDATE databaseid SET ""version"" = @version WHERE id = 0";

        public DatabaseVersionUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramVersion = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@version" };
            _command.Parameters.Add(_paramVersion);
        }

        public async Task UpdateAsync(int version)
        {
            _paramVersion.Value = version;
            // If no row with id 0 exists, nothing changes and no error is raised;
            // DatabaseIdUpdater's upsert is what creates that row.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
