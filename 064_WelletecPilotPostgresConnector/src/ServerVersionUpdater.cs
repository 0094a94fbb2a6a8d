/*
 * Writes a version string into server_version of the databaseid rows whose data equals a database
 * GUID; ServerVersionSelector reads that column back.
 */
using System.Data;
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ServerVersionUpdater : DisposableCommandBase
    {
        private const string COMMAND = @"update databaseid set server_version = @version where data = @databaseId";
        private readonly NpgsqlParameter _paramDbId;
        private readonly NpgsqlParameter _paramVersion;

        public ServerVersionUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramDbId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@databaseId" };
            _paramVersion = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@version" };
            // Parameters are matched to the SQL by name, so the AddRange order does not matter.
            _command.Parameters.AddRange(new[] { _paramDbId, _paramVersion });
        }

        public async Task UpdateVersionAsync(Guid databaseId, Version version)
        {
            _paramDbId.Value = databaseId;
            _paramVersion.Value = version.ToString();
            // If no row has that GUID, nothing is updated and no error is raised.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
