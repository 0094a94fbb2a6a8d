/*
 * Inserts a famediator row that links a file id to an object id and an fa id. The parameters are
 * built once and AddAsync rebinds them on each call, so an instance can be reused on its
 * connection.
 */
using System.Data;
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class FAMediatorFilesAdder : DisposableCommandBase
    {
        /// <summary>
        /// FArMediatorFilesUpdater's ON CONFLICT (file_id) needs a unique index on file_id, so
        /// adding a file_id that is already present makes this plain insert fail. Use the updater
        /// to replace a row.
        /// </summary>
        private const string COMMAND = @"INSERT INTO famediator (file_id, object_id, fa_id) VALUES (@fileId, @objectId, @faId)";

        private readonly NpgsqlParameter _paramFileId;
        private readonly NpgsqlParameter _paramObjectId;
        private readonly NpgsqlParameter _paramToFaId;

        public FAMediatorFilesAdder(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramFileId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@fileId" };
            _paramObjectId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@objectId" };
            _paramToFaId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@faId" };

            _command.Parameters.AddRange(new[] { _paramFileId, _paramObjectId, _paramToFaId });
        }

        public async Task AddAsync(Guid fileId, Guid objId, Guid toFaId)
        {
            _paramFileId.Value = fileId;
            _paramObjectId.Value = objId;
            _paramToFaId.Value = toFaId;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
