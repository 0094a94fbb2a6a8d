/*
 * Counts the server sessions on a named database that come from the same client address as this
 * connection. It uses pg_stat_activity and inet_client_addr(), and the count includes this session
 * when it is attached to that database.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector;

public class ServerActiveConnectionsSelector : IDisposable
{
    private readonly NpgsqlCommand _command;
    private readonly NpgsqlParameter _paramDbName;

    public ServerActiveConnectionsSelector(NpgsqlConnection connection)
    {
        // Over a Unix-domain socket, inet_client_addr() is NULL, so the equality matches no
        // session and the count is 0.
        _command = new NpgsqlCommand
        {
            Connection = connection,
            CommandText = "SELECT count(pid) FROM pg_catalog.pg_stat_activity where client_addr = (select inet_client_addr()) and datname =  @dbname"
        };

        _paramDbName = new NpgsqlParameter
        {
            DbType = DbType.String,
            ParameterName = "@dbname"
        };

        _command.Parameters.Add(_paramDbName);
    }

    public async Task<int> SelectAsync(string databaseName)
    {
        _paramDbName.Value = databaseName;
        await using var reader = await _command.ExecuteReaderAsync();

        // An aggregate without GROUP BY returns exactly one row, so a count, possibly 0, is what
        // normally comes back.
        if (!await reader.ReadAsync())
            throw new Exception("Can not find active sessions");

        return reader.GetInt32(0);
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
