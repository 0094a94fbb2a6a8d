/*
 * Reads serialized DObject rows from the objects table, either one page at a time in id order or
 * by a set of ids. Each row's data bytes are turned back into a DObject through ProtoSerializer.
 * Both commands and their parameters are built once in the constructor and reused, and each call
 * only sets parameter values, so calls on one instance must not overlap. Dispose releases the two
 * commands, while the connection passed in stays with the caller.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    public class ObjectsAllSelectorLimitOld : IObjectsAllSelectorLimit, IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramLimit;
        private readonly NpgsqlParameter _paramOffset;
        private readonly NpgsqlParameter _paramIds;
        private readonly NpgsqlCommand _selectObjCommand;

        public ObjectsAllSelectorLimitOld(NpgsqlConnection connection)
        {
            // Ordering by id keeps pages stable between calls, so consecutive offsets neither skip
            // nor repeat rows. For example, limit 100 with offset 200 returns the 201st to 300th
            // objects by id.
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "SELECT data FROM objects ORDER BY id LIMIT @limit OFFSET @offset"
            };
            // Allows 300 seconds for a page query.
            _command.CommandTimeout = 300;
            _paramLimit = new NpgsqlParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@limit"
            };
            _paramOffset = new NpgsqlParameter
            {
                DbType = DbType.Int64,
                ParameterName = "@offset"
            };

            _command.Parameters.Add(_paramLimit);
            _command.Parameters.Add(_paramOffset);


            _selectObjCommand = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = " SELECT data FROM objects WHERE id = any(@ids)"
            };

            // A uuid array parameter lets a single query match any number of ids through =
            // any(@ids).
            _paramIds = new NpgsqlParameter
            {
                ParameterName = "@ids",
                NpgsqlDbType = NpgsqlDbType.Uuid | NpgsqlDbType.Array
            };
            _selectObjCommand.Parameters.Add(_paramIds);
        }

        public async Task<IReadOnlyList<DObject>> SelectAsync(int limit, int offset, CancellationToken ct)
        {
            _paramLimit.Value = limit;
            _paramOffset.Value = offset;

            using (var reader = await _command.ExecuteReaderAsync(ct))
            {
                List<DObject> result = new List<DObject>();
                while (await reader.ReadAsync(ct))
                {
                    // Checks the token between rows as well, so cancellation during a long page
                    // stops before the next row is deserialized.
                    ct.ThrowIfCancellationRequested();
                    var data = (byte[])reader.GetValue(0);
                    var obj = Deserialize(data);
                    result.Add(obj);
                }
                return result;
            }
        }

        /// <summary>
        /// Rows come back in the order the database returns them, not the order of ids. Ids with no
        /// matching row are simply absent from the result.
        /// </summary>
        public async Task<IReadOnlyList<DObject>> SelectAsync(IReadOnlyList<Guid> ids)
        {
            _paramIds.Value = ids;

            using (var reader = await _selectObjCommand.ExecuteReaderAsync())
            {
                List<DObject> result = new List<DObject>();
                while (await reader.ReadAsync())
                {
                    var data = (byte[])reader.GetValue(0);
                    var obj = Deserialize(data);
                    result.Add(obj);
                }
                return result;
            }
        }

        private DObject Deserialize(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DObject>(ms);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
            _selectObjCommand.Dispose();
        }
    }
}
