/*
 * Inserts one row into the databaseid table, holding a Guid in data and an integer in id, using a
 * plain INSERT with no conflict handling.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class TestUpdater : DisposableCommandBase
    {
        const string COMMAND = "INSERT INTO databaseid (id, data) VALUES (@id, @data)";
        private readonly NpgsqlParameter _paramdbId;
        private readonly NpgsqlParameter _paramId;

        public TestUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramdbId = new NpgsqlParameter { DbType = System.Data.DbType.Guid, ParameterName = "@data" };
            _command.Parameters.Add(_paramdbId);

            _paramId = new NpgsqlParameter { DbType = System.Data.DbType.Int32, ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// id defaults to 1, and the Guid argument goes into the data column, not into id.
        /// </summary>
        public async Task UpdateAsync(Guid dbid, int id = 1)
        {
            _paramId.Value = id;
            _paramdbId.Value = dbid;

            await _command.ExecuteNonQueryAsync();
        }
    }
}
