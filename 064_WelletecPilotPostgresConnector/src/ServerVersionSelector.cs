/*
 * Reads the server_version text stored for a database GUID in databaseid.
 */
using System.Data;
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    internal class ServerVersionSelector : DisposableCommandBase
    {
        private readonly NpgsqlParameter _paramId;

        private const string COMMAND = @"SELECT server_version FROM databaseid WHERE data = @id";

        public ServerVersionSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
        }

        public async Task<string> SelectAsync(Guid databaseId)
        {
            _paramId.Value = databaseId;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                {
                    return "0.0.0.0";
                }
                var value = reader["server_version"];
                if (value != DBNull.Value)
                {
                    // The stored text is returned as it is, so "2.1" stays "2.1" and is not padded
                    // to four parts.
                    return value.ToString();
                }
                return "0.0.0.0";
            }
        }
    }
}
