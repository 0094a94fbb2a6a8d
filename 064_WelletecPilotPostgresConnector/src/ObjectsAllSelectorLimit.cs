/*
 * Pages through all stored objects, or fetches a chosen set of them by id, deserializing each
 * protobuf data blob into a DObject and setting LastChange from its column. Two commands are built
 * once over the same connection, each with its own parameters, and Dispose releases both.
 */
using Welletec.Pilot.Common;
using System;
using System.IO;
using Npgsql;
using System.Threading;
using System.Data;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Welletec.Pilot.PostgresConnector
{
    public class ObjectsAllSelectorLimit : IObjectsAllSelectorLimit, IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramLimit;
        private readonly NpgsqlParameter _paramOffset;
        private readonly NpgsqlParameter _paramIds;
        private readonly NpgsqlCommand _selectObjCommand;

        public ObjectsAllSelectorLimit(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand() { Connection = connection, CommandText = "SELECT data, last_change FROM objects ORDER BY id LIMIT @limit OFFSET @offset" };
            _paramLimit = new NpgsqlParameter() { DbType = DbType.Int32, ParameterName = "@limit" };
            _paramOffset = new NpgsqlParameter() { DbType = DbType.Int64, ParameterName = "@offset" };
            _command.Parameters.Add(_paramLimit);
            _command.Parameters.Add(_paramOffset);

            _selectObjCommand = new NpgsqlCommand { Connection = connection, CommandText = " SELECT data, last_change FROM objects WHERE id = any(@ids)" };
            _paramIds = new NpgsqlParameter() { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Uuid | NpgsqlTypes.NpgsqlDbType.Array, ParameterName = "@ids" };
            _selectObjCommand.Parameters.Add(_paramIds);
        }

        /// <summary>
        /// Ordering by id keeps pages stable while the table is unchanged: limit 100 with offset
        /// 200 returns the 201st to 300th objects by id, and an offset past the end returns an
        /// empty list. The token is passed to both execution and reads, and it is also checked
        /// before each row is deserialized.
        /// </summary>
        public async Task<IReadOnlyList<DObject>> SelectAsync(int limit, int offset, CancellationToken ct)
        {
            _paramLimit.Value = limit;
            _paramOffset.Value = offset;

            using (var reader = await _command.ExecuteReaderAsync(ct))
            {
                var result = new List<DObject>();
                while (await reader.ReadAsync(ct))
                {
                    ct.ThrowIfCancellationRequested();
                    var obj = Deserialize((byte[])reader.GetValue(0));
                    obj.LastChange = reader.GetInt64(1);
                    result.Add(obj);
                }
                return result;
            }
        }

        /// <summary>
        /// Takes no cancellation token and has no ORDER BY, so results follow database order; ids
        /// with no stored object are left out rather than returned as null.
        /// </summary>
        public async Task<IReadOnlyList<DObject>> SelectAsync(IReadOnlyList<Guid> ids)
        {
            _paramIds.Value = ids;
            using (var reader = await _selectObjCommand.ExecuteReaderAsync())
            {
                var result = new List<DObject>();
                while (await reader.ReadAsync())
                {
                    var obj = Deserialize((byte[])reader.GetValue(0));
                    obj.LastChange = reader.GetInt64(1);
                    result.Add(obj);
                }
                return result;
            }
        }

        /// <summary>
        /// Shared by both queries so that each row is decoded the same way.
        /// </summary>
        private DObject Deserialize(byte[] bytes)
        { 
            using (var memoryStream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DObject>(memoryStream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
            _selectObjCommand.Dispose();
        }
    }
}
