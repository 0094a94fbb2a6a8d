/*
 * Inserts a single row into databaseid, pairing an integer id (1 unless given) with a Guid written
 * to the data column. The statement has no conflict clause, so it is a plain insert rather than an
 * upsert.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class TestUpdater : DisposableCommandBase
    {
        private const string COMMAND = "INSERT INTO databaseid (id, data) VALUES (@id, @data)";
        public TestUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            // The Guid parameter is named @data, so dbid lands in the data column while id lands
            // in the id column.
            _paramdbId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@data" };          
            _command.Parameters.Add(_paramdbId);
            _paramId = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
        }

        private readonly NpgsqlParameter _paramdbId;
        private readonly NpgsqlParameter _paramId;

        public async Task UpdateAsync(Guid dbid, int id = 1)
        {
            _paramId.Value = id;
            _paramdbId.Value = dbid;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
