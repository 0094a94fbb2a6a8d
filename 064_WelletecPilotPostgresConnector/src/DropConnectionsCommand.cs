/*
 * Terminates the other server sessions attached to a named database. Only sessions of the same
 * user as this connection are affected, and the caller's own backend is excluded.
 */
using System;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector;

public class DropConnectionsCommand : IDisposable
{
    private readonly NpgsqlCommand _command;

    public DropConnectionsCommand(NpgsqlConnection connection)
    {
        _command = new NpgsqlCommand { Connection = connection };
    }

    public async Task DropConnectionsAsync(string dbName)
    {
        _command.CommandText = $"SELECT pg_terminate_backend(pg_stat_activity.pid) " +
                               $"FROM pg_stat_activity " +
                               $"WHERE pg_stat_activity.datname = @dbName AND pg_stat_activity.usename = @userName AND pid <> pg_backend_pid();";
        // Parameters are added anew on every call, so they are cleared first; otherwise a second
        // call would carry duplicate parameter names.
        _command.Parameters.Clear();
        // A null name becomes DBNull, and comparing datname to NULL matches no row, so nothing is
        // terminated.
        _command.Parameters.AddWithValue("@dbName", (object)dbName ?? DBNull.Value);
        _command.Parameters.AddWithValue("@userName", (object)_command.Connection.UserName ?? DBNull.Value);

        await _command.ExecuteNonQueryAsync();
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
