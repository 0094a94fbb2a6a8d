/*
 * Reads the integer version column of the databaseid row keyed 0.
 */
using System;
using Npgsql;
using NpgsqlTypes;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class DatabaseVersionSelector : DisposableCommandBase
    {
        private const string COMMAND = @"SELECT version FROM databaseid WHERE id = @id";

        public DatabaseVersionSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _command.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Integer, Value = 0, ParameterName = "@id" });
        }

        public async Task<int> GetVersionAsync()
        {
            var version = await _command.ExecuteScalarAsync();

            // Null means no row with id 0, and DBNull means the row exists with version unset.
            // Both give 0, so an unversioned database reads the same as version 0.
            if (version == null || version == DBNull.Value)
            {
                return 0;
            }

            return (int)version;
        }
    }
}
