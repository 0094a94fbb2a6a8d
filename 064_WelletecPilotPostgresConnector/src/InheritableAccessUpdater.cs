/*
 * Keeps the interitable_access table in step with an object's access list. A non-empty list is
 * protobuf-serialized and upserted under the object id, while an empty list deletes the object's
 * row. Two commands, each with its own parameters, are built once on the given connection and
 * reused for every call. Dispose releases both commands.
 */
using Welletec.Pilot.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;
using System.Data;
using System.Data.Common;

namespace Welletec.Pilot.PostgresConnector
{
    public class InheritableAccessUpdater : IDisposable
    {
        private readonly DbCommand _replaceCommand;
        private readonly DbParameter _replaceParamId;
        private readonly DbParameter _replaceParamAccess;
        private readonly DbCommand _deleteCommand;
        private readonly DbParameter _deleteParamId;
        public InheritableAccessUpdater(NpgsqlConnection connection, bool actualVersion = true)
        {
            _replaceCommand = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "INSERT INTO interitable_access (object_id, access) VALUES (@objectId, @access) ON CONFLICT (object_id) DO UPDATE SET access = excluded.access"
            };
            _replaceParamId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@objectId" };
            _replaceParamAccess = new NpgsqlParameter { DbType = DbType.Binary, ParameterName = "@access" };

            _replaceCommand.Parameters.Add(_replaceParamId);
            _replaceCommand.Parameters.Add(_replaceParamAccess);

            _deleteCommand = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "DELETE FROM interitable_access WHERE object_id = @objectId "
            };
            _deleteParamId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@objectId" };
            _deleteCommand.Parameters.Add(_deleteParamId);
        }

        
        public async Task UpdateAsync(Guid objId, List<AccessRecord> access)
        {
            // Any() throws for a null list. An empty list means the object should have no stored
            // row at all, not a row holding an empty serialized list.
            if (access.Any())
            {
                _replaceParamId.Value = objId;
                using (var stream = new MemoryStream())
                {
                    ProtoSerializer.Serialize(stream, access);
                    stream.Position = 0;
                    _replaceParamAccess.Value = stream.ToArray();
                }

                // Because of the ON CONFLICT clause, this either inserts the object's first row or
                // replaces the access bytes of its existing row.
                await _replaceCommand.ExecuteNonQueryAsync();
            }
            else
            {
                _deleteParamId.Value = objId;
                await _deleteCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Disposes only the two commands; the connection passed in is not touched here.
        /// </summary>
        public void Dispose()
        {
            _replaceCommand.Dispose();
            _deleteCommand.Dispose();
        }
    }
}
