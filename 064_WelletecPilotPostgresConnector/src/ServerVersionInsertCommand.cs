/*
 * Appends a server version string to config.version through its own command, without
 * DisposableCommandBase. The schema is named in the SQL, so search_path does not matter, and the
 * single VALUES entry fills the table's first column.
 */
using System;
using System.Data;
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ServerVersionInsertCommand : IDisposable
    {
        private const string COMMAND = @"INSERT INTO config.version VALUES(@version)";
        private readonly NpgsqlParameter _paramVersion;
        private readonly NpgsqlCommand _command;

        public ServerVersionInsertCommand(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = COMMAND,
                CommandType = CommandType.Text
            };
            _paramVersion = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@version" };
            _command.Parameters.Add(_paramVersion);
        }

        public async Task InsertAsync(Version serverVersion)
        {
            _paramVersion.Value = serverVersion.ToString();
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
