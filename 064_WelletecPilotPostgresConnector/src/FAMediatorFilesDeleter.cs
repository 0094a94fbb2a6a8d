/*
 * Removes the famediator rows for one file_id, using a reusable command with a single rebound
 * parameter.
 */
using System.Data;
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class FAMediatorFilesDeleter : DisposableCommandBase
    {
        private const string COMMAND = @"DELETE FROM famediator WHERE file_id = @fileId";

        private readonly NpgsqlParameter _paramFileId;

        public FAMediatorFilesDeleter(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramFileId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@fileId" };
            _command.Parameters.Add(_paramFileId);
        }

        public async Task DeleteAsync(Guid fileId)
        {
            _paramFileId.Value = fileId;
            // A file_id with no row deletes nothing and raises no error.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
