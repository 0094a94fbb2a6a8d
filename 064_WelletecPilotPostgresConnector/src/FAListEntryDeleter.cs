/*
 * Deletes faslist rows by fa_id. One command is built once and its single parameter is rebound on
 * each call.
 */
using System.Data;
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class FAListEntryDeleter : DisposableCommandBase
    {
        private const string COMMAND = @"DELETE FROM faslist WHERE fa_id = @faId";

        private readonly NpgsqlParameter _paramFaId;

        public FAListEntryDeleter(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramFaId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@faId" };
            _command.Parameters.Add(_paramFaId);
        }

        public async Task DeleteAsync(Guid faId)
        {
            _paramFaId.Value = faId;
            // Deleting an fa_id that is not present affects zero rows and is not an error.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
