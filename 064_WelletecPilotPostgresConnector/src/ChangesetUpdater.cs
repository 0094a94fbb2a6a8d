/*
 * Writes a changeset as an upsert keyed on id: a new id inserts a row, and an existing id has its
 * data blob and identity replaced. Id and Identity go into their own columns while the whole
 * object, serialized with protobuf, goes into data, so readers can take either.
 */
using Welletec.Pilot.Common;
using System;
using Npgsql;
using NpgsqlTypes;
using System.Data;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChangesetUpdater : DisposableCommandBase
    {
        private const string COMMAND = "INSERT INTO changesets (id, identity, data) VALUES (@id,@identity,@data) ON CONFLICT (id) DO UPDATE SET data = excluded.data, identity = excluded.identity";
        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramIdentity;
        private readonly NpgsqlParameter _paramData;

        public ChangesetUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter() { DbType = DbType.Int64, ParameterName = "@id" };
            _paramIdentity = new NpgsqlParameter() { DbType = DbType.Guid, ParameterName = "@identity" };
            _paramData = new NpgsqlParameter() { DbType = DbType.Binary, ParameterName = "@data" };
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramIdentity);
            _command.Parameters.Add(_paramData);
        }

        /// <summary>
        /// Every parameter is set before execution because the command and its parameters are
        /// reused across calls. The serialized bytes are copied out of the stream before the stream
        /// is disposed.
        /// </summary>
        public async Task UpdateAsync(DChangeset changeset)
        {
            _paramId.Value = changeset.Id;
            _paramIdentity.Value = changeset.Identity;

            using (var memoryStream = new System.IO.MemoryStream())
            {
                ProtoSerializer.Serialize(memoryStream, changeset);
                memoryStream.Position = 0;
                _paramData.Value = memoryStream.ToArray();
            }

            await _command.ExecuteNonQueryAsync();
        }
    }
}
