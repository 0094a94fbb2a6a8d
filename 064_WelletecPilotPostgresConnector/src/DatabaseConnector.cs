/*
 * Opens a PostgreSQL connection and returns it already open; the caller owns it and must dispose
 * it.
 */
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class DatabaseConnector
    {
        public NpgsqlConnection Connect(string connectionString)
        {
            var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            return connection;

        }
    }
}
