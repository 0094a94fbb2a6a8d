/*
 * Reads the stored database GUID from the data column of the databaseid row whose id is 0, the
 * only key this selector binds.
 */
using Npgsql;
using NpgsqlTypes;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class DatabaseIdSelector : DisposableCommandBase
    {
        private const string COMMAND = @"SELECT data FROM databaseid WHERE id = @id";

        public DatabaseIdSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _command.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Integer, Value = 0, ParameterName = "@id" });
        }

        public async Task<Guid> GetIdAsync()
        {
            var id = await _command.ExecuteScalarAsync();
            // When no row has id 0, ExecuteScalarAsync returns null and the method reports
            // Guid.Empty.
            if (id == null)
            {
                return Guid.Empty;
            }
            return (Guid)id;
        }
    }
}
