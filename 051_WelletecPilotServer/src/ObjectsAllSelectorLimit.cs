/*
 * Pages through the objects table and loads objects by id. Each data blob is decoded with
 * ProtoSerializer, and last_change is copied onto the result. Three commands are kept: an
 * OFFSET-based page query, a keyset query whose text is rebuilt per call with an optional id
 * filter, and an IN query rebuilt from the requested ids. Every query runs inside the pool's
 * ExecuteCommandAsync. ObjectsAllGuidsSelector lists all ids in id order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    public class ObjectsAllSelectorLimit : IObjectsAllSelectorLimit, IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLimit;
        private readonly SQLiteParameter _paramOffset;

        private readonly SQLiteCommand _selectObjCommand;

        private readonly SQLiteParameter _paramLastId;
        private readonly SQLiteCommand _fastCommand;

        public ObjectsAllSelectorLimit(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand { CommandText = "SELECT data, last_change FROM [objects] ORDER BY id LIMIT ? OFFSET ?" };
            _paramLimit = new SQLiteParameter { DbType = DbType.Int32 };
            _paramOffset = new SQLiteParameter { DbType = DbType.Int64 };

            _command.Parameters.Add(_paramLimit);
            _command.Parameters.Add(_paramOffset);

            _selectObjCommand = new SQLiteCommand { CommandText = " SELECT data, last_change FROM [objects] WHERE id IN " };
            _fastCommand = new SQLiteCommand();

            // _paramLimit is added to both _command and _fastCommand, so both queries read the
            // limit from the same parameter object.
            _paramLastId = new SQLiteParameter("@lastId", DbType.Guid);
            _fastCommand.Parameters.Add(_paramLastId);
            _fastCommand.Parameters.Add(_paramLimit);
        }

        private readonly string _baseQuery = @"
        SELECT id, data, last_change
        FROM objects 
        {0}
        ORDER BY id 
        LIMIT ?";

        /// <summary>
        /// Offset paging in id order. Example: limit 50 with offset 100 returns the 101st to 150th
        /// rows, or fewer at the end of the table.
        /// </summary>
        public async Task<IReadOnlyList<DObject>> SelectAsync(int limit, int offset, CancellationToken ct)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramLimit.Value = limit;
                _paramOffset.Value = offset;
                using (var reader = await _command.ExecuteReaderAsync(ct))
                {
                    var result = new List<DObject>();

                    while (await reader.ReadAsync(ct))
                    {
                        // Cancellation is checked on each row as well as by ReadAsync, so a long
                        // page stops between objects.
                        ct.ThrowIfCancellationRequested();

                        var obj = Deserialize((byte[])reader.GetValue(0));
                        obj.LastChange = reader.GetInt64(1);

                        result.Add(obj);
                    }

                    return result;
                }
            });
        }

        /// <summary>
        /// Keyset paging: pass null for the first page, then the id of the previous page's last
        /// row. Rows come back sorted by id, strictly after lastId, with at most limit of them.
        /// </summary>
        public async Task<IReadOnlyList<DObject>> SelectByLastIdAsync(int limit, Guid? lastId, CancellationToken ct)
        {
            return await _connectionPool.ExecuteCommandAsync(_fastCommand, async () =>
            {
                var lastIdFilter = lastId.HasValue ? "WHERE id > @lastId" : "";
                // This sets the text of the last-id command only, so the offset-based
                // SelectAsync keeps its own query.
                _fastCommand.CommandText = string.Format(_baseQuery, lastIdFilter);

                _paramLimit.Value = limit;
                // With no lastId the WHERE clause is absent, and @lastId is bound to DBNull
                // without being referenced.
                _paramLastId.Value = lastId.HasValue ? lastId.Value : DBNull.Value;

                using (var reader = await _fastCommand.ExecuteReaderAsync(ct))
                {
                    var result = new List<DObject>();

                    while (await reader.ReadAsync(ct))
                    {
                        ct.ThrowIfCancellationRequested();

                        // Column 0, the id, is not read here; data and last_change are columns 1
                        // and 2.
                        long last_change = reader.GetInt64(2);
                        var data = (byte[])reader.GetValue(1);

                        var obj = Deserialize(data);
                        obj.LastChange = last_change;

                        result.Add(obj);
                    }

                    return result;
                }
            });
        }

        public async Task<IReadOnlyList<DObject>> SelectAsync(IReadOnlyList<Guid> ids)
        {
            return await _connectionPool.ExecuteCommandAsync(_selectObjCommand, async () =>
            {
                // Each Guid becomes an x'…' blob literal of its ToByteArray bytes, so the list
                // matches only ids whose stored form is those 16 bytes. Example: two ids give IN
                // (x'<32 hex digits>',x'<32 hex digits>'). Rows come back in no guaranteed order,
                // and missing ids are simply absent.
                var selectCommand = " SELECT data, last_change FROM [objects] WHERE  id IN " + "(x'" + string.Join("',x'", ids.Select(x => ByteArrayToString(x.ToByteArray()))) + "')";
                _selectObjCommand.CommandText = selectCommand;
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
            });
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, in array order. For example, bytes 0x0A and
        /// 0xFF give "0aff".
        /// </summary>
        private static string ByteArrayToString(byte[] ba)
        {
            var hex = new System.Text.StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);

            return hex.ToString();
        }

        /// <summary>
        /// Shared by all three queries. Callers set LastChange afterwards from the last_change
        /// column.
        /// </summary>
        private DObject Deserialize(byte[] bytes)
        {
            using (var memory = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DObject>(memory);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
            _selectObjCommand.Dispose();
            _fastCommand.Dispose();
        }
    }

    public class ObjectsAllGuidsSelector : IObjectsGuidsSelector
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        public ObjectsAllGuidsSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand { CommandText = "SELECT id FROM [objects] ORDER BY id" };
        }

        /// <summary>
        /// Returns every id in the objects table, sorted by id.
        /// </summary>
        public async Task<IReadOnlyList<Guid>> SelectAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<Guid>();

                    while (await reader.ReadAsync())
                    {
                        result.Add(reader.GetGuid(0));
                    }

                    return result;
                }
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
