/*
 * Writes the database GUID into the databaseid row keyed 0. The first call creates that row, and
 * later calls overwrite its data column.
 */
using System.Data;
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class DatabaseIdUpdater : DisposableCommandBase
    {
        private readonly NpgsqlParameter _paramId;

        /// <summary>
        /// ON CONFLICT on id turns a repeated insert into an update, so calls keep a single row
        /// with id 0 instead of failing on the key.
        /// </summary>
        private const string COMMAND = @"INSERT INTO databaseid (""id"", ""data"") VALUES (@id, @data) ON CONFLICT (""id"") DO UPDATE SET ""data"" = excluded.data";

        public DatabaseIdUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            // The id stays fixed at 0; only @data is rebound on each call.
            _command.Parameters.Add(new NpgsqlParameter { DbType = DbType.Int32, Value = 0, ParameterName = "@id" });
            _paramId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@data" };
            _command.Parameters.Add(_paramId);
        }

        public async Task UpdateAsync(Guid dbId)
        {
            _paramId.Value = dbId;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
