/*
 * Reads the objects table in pages and decodes each row's data blob with ProtoSerializer. It
 * offers three reads: offset paging sorted by id, keyset paging that continues after a given id,
 * and lookup by a list of ids. Each read runs its own command through the pool's
 * ExecuteCommandAsync, and the callback sets parameter values or command text just before
 * executing. The limit parameter object is added to both _command and _oldCommand, so each call
 * writes its value before use. Dispose releases all three commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class ObjectsAllSelectorLimitOld : IObjectsAllSelectorLimit, IDisposable
    {
        private readonly IConnectionPool _connectionPool;

        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLimit;

        private readonly SQLiteCommand _selectObjCommand;
        private readonly SQLiteParameter _paramLastId;
        private readonly SQLiteParameter _paramOffset;

        private readonly SQLiteCommand _oldCommand;

        public ObjectsAllSelectorLimitOld(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand();
            // This limit parameter is shared by _command and, after the first SelectAsync call, by
            // _oldCommand as well.
            _paramLimit = new SQLiteParameter() { DbType = DbType.Int32, ParameterName = "@limit" };
            _paramLastId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@lastId" };
            _command.Parameters.Add(_paramLimit);
            _paramOffset = new SQLiteParameter() { DbType = DbType.Int64, ParameterName = "@offset" };
            _oldCommand = new SQLiteCommand
            {
                CommandText = $"SELECT data FROM [objects] ORDER BY id LIMIT @limit OFFSET @offset"
            };

            _selectObjCommand = new SQLiteCommand
            {
                CommandText = " SELECT data FROM [objects] WHERE id IN "
            };
        }

        /// <summary>
        /// Offset paging. With limit 500 and offset 1000 the query returns rows 1001 to 1500 in id
        /// order, or fewer near the end of the table.
        /// </summary>
        public async Task<IReadOnlyList<DObject>> SelectAsync(int limit, int offset, CancellationToken ct)
        {
            return await _connectionPool.ExecuteCommandAsync(_oldCommand, async () =>
            {
                // Parameters are attached on the first call only. Later calls find Count non-zero
                // and only reassign the values.
                if (_oldCommand.Parameters.Count == 0)
                {
                    _oldCommand.Parameters.Add(_paramLimit);
                    _oldCommand.Parameters.Add(_paramOffset);
                }

                _paramLimit.Value = limit;
                _paramOffset.Value = offset;


                using (var reader = await _oldCommand.ExecuteReaderAsync(ct))
                {
                    var result = new List<DObject>();
                    while (await reader.ReadAsync(ct))
                    {
                        ct.ThrowIfCancellationRequested();
                        // Column 0 is the data blob. The cast throws if it is NULL.
                        var dObject = Deserialize<DObject>((byte[])reader.GetValue(0));
                        result.Add(dObject);
                    }
                    return result;

                }
            });
        }


        /// <summary>
        /// Keyset paging: at most limit rows with id greater than lastId, sorted by id. A null
        /// lastId starts from the lowest id. Passing the last id of the previous page continues
        /// right after it without counting skipped rows.
        /// </summary>
        public async Task<IReadOnlyList<Core.UpdateScripts.S20260320_LastChange.DObjectLastChange>> SelectByLastIdAsync(int limit, Guid? lastId, CancellationToken ct)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                var whereClause = lastId.HasValue ? "WHERE id > @lastId" : "";

                // The lastId parameter is removed on every call and added back only when a value
                // is given. A null lastId therefore leaves no parameter without a placeholder.
                _command.Parameters.Remove(_paramLastId);
                if (lastId.HasValue)
                {
                    _command.Parameters.Add(_paramLastId);
                    _paramLastId.Value = lastId;
                }
                // The command text is rebuilt on each call so the WHERE clause appears only when
                // lastId is set.
                _command.CommandText = $"SELECT id, data  FROM objects {whereClause} ORDER BY id LIMIT @limit;";

                _paramLimit.Value = limit;
                using (var reader = await _command.ExecuteReaderAsync(ct))
                {
                    var result = new List<Core.UpdateScripts.S20260320_LastChange.DObjectLastChange>();
                    while (await reader.ReadAsync(ct))
                    {
                        ct.ThrowIfCancellationRequested();
                        // Column 1 is the data blob; column 0 holds the id.
                        var data = ((byte[])reader.GetValue(1));
                        var dObject = Deserialize<Core.UpdateScripts.S20260320_LastChange.DObjectLastChange>(data);
                        result.Add(dObject);
                    }

                    return result;
                }
            });
        }


        /// <summary>
        /// Builds the IN list as one blob literal per id, e.g. for two ids the text ends with id IN
        /// (x'&lt;32 hex&gt;',x'&lt;32 hex&gt;'). The literals come from Guid.ToByteArray, so they
        /// match only ids stored as those 16 bytes. No ORDER BY is given, so results need not
        /// follow the order of ids. Ids with no row are simply absent.
        /// </summary>
        public async Task<IReadOnlyList<DObject>> SelectAsync(IReadOnlyList<Guid> ids)
        {
            return await _connectionPool.ExecuteCommandAsync(_selectObjCommand, async () =>
            {
                var commandText = " SELECT data FROM [objects] WHERE " +
                                  " id IN (x'" + string.Join("',x'", ids.Select(x => ByteArrayToString(x.ToByteArray()))) + "')";
                _selectObjCommand.CommandText = commandText;
                using (var reader = await _selectObjCommand.ExecuteReaderAsync())
                {
                    var result = new List<DObject>();
                    while (await reader.ReadAsync())
                    {
                        var dObject = Deserialize<DObject>((byte[])reader.GetValue(0));
                        result.Add(dObject);
                    }

                    return result;
                }
            });
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits: byte 10 becomes "0a", and a 16-byte Guid
        /// becomes 32 characters.
        /// </summary>
        private static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Wraps the blob in a MemoryStream for ProtoSerializer. T selects the target type, here
        /// DObject or DObjectLastChange.
        /// </summary>
        private T Deserialize<T>(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<T>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
            _oldCommand.Dispose();
            _selectObjCommand.Dispose();
        }
    }
}
