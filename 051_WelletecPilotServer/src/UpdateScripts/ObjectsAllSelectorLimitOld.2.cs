/*
 * Pages through the objects table and deserializes each data blob with ProtoSerializer. One method
 * pages by LIMIT and OFFSET in id order, one pages by keyset, taking rows whose id is above the
 * last one seen, and one fetches a given set of ids through an IN list of hex blob literals. Each
 * query runs inside the pool's ExecuteCommandAsync with its own long-lived command. The limit
 * parameter object is shared by the offset and keyset commands and is set just before each
 * executes, so calls should not overlap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.UpdateScripts.S20260320_LastChange;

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
            // Shared: added to _command here and to _oldCommand on that command's first use.
            _paramLimit = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@limit" };
            _paramLastId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@lastId"};
            _command.Parameters.Add(_paramLimit);

            _paramOffset = new SQLiteParameter { DbType = DbType.Int64, ParameterName = "@offset" };
            _oldCommand = new SQLiteCommand { CommandText = "SELECT data FROM [objects] ORDER BY id LIMIT @limit OFFSET @offset" };
            _selectObjCommand = new SQLiteCommand
            {
                CommandText = " SELECT data FROM [objects] WHERE id IN " 
            };
        }

        public async Task<IReadOnlyList<DObject>> SelectAsync(int limit, int offset, CancellationToken ct)
        {
            return await _connectionPool.ExecuteCommandAsync(_oldCommand, async () =>
            {
                // _oldCommand starts with no parameters, so they are attached on the first call
                // only; later calls just overwrite the values.
                if (_oldCommand.Parameters.Count == 0)
                {
                    _oldCommand.Parameters.Add(_paramLimit);
                    _oldCommand.Parameters.Add(_paramOffset);
                }

                _paramLimit.Value = limit;
                // Example: limit 100 and offset 200 return the 201st to 300th rows in id order.
                _paramOffset.Value = offset;

                using var reader = await _oldCommand.ExecuteReaderAsync(ct);
                var result = new List<DObject>();
                while (await reader.ReadAsync(ct))
                {
                    ct.ThrowIfCancellationRequested();
                    // A NULL data cell reads as DBNull, and this cast throws InvalidCastException.
                    var d = Deserialize<DObject>((byte[])reader.GetValue(0));
                    result.Add(d);
                }

                return result;
            });
        }

        /// <summary>
        /// Pass null for the first page, then the id of the last row of the previous page; each
        /// page starts strictly after that id.
        /// </summary>
        public async Task<IReadOnlyList<DObjectLastChange>> SelectByLastIdAsync(int limit, Guid? lastId, CancellationToken ct)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                // With lastId null the query returns the first limit rows by id; with a value it
                // adds WHERE id > @lastId.
                var whereClause = lastId.HasValue ? "WHERE id > @lastId" : "";
                
                // The lastId parameter is removed on every call and re-added only when the WHERE
                // clause refers to it, so the parameter list matches the SQL text built below.
                _command.Parameters.Remove(_paramLastId);
                if (lastId.HasValue)
                {
                    _command.Parameters.Add(_paramLastId);
                    _paramLastId.Value = lastId;
                }
                
                _command.CommandText = string.Format(
                    "SELECT id, data " +
                    " FROM objects {0} ORDER BY id" +
                    " LIMIT @limit;", whereClause);
                _paramLimit.Value = limit;
                using var reader = await _command.ExecuteReaderAsync(ct);
                var result = new List<DObjectLastChange>();
                while (await reader.ReadAsync(ct))
                {
                    ct.ThrowIfCancellationRequested();
                    // Column 0 holds the id; only column 1, the blob, is deserialized, here as
                    // DObjectLastChange.
                    var bytes = ((byte[])reader.GetValue(1));
                    var v = Deserialize<DObjectLastChange>(bytes);
                    result.Add(v);
                }
                return result;
            });
        }

        public async Task<IReadOnlyList<DObject>> SelectAsync(IReadOnlyList<Guid> ids)
        {
            return await _connectionPool.ExecuteCommandAsync(_selectObjCommand, async () =>
            {
                // Each Guid becomes x'...' built from ToByteArray, so the IN list compares raw
                // 16-byte blobs. There is no ORDER BY, so rows need not come back in the order of
                // ids.
                var sql = $" SELECT data FROM [objects] WHERE  id IN (x'{string.Join("',x'", ids.Select(x => ByteArrayToString(x.ToByteArray())))}')";

                _selectObjCommand.CommandText = sql;
                using var reader = await _selectObjCommand.ExecuteReaderAsync();
                var result = new List<DObject>();
                while (await reader.ReadAsync())
                {
                    var d = Deserialize<DObject>((byte[])reader.GetValue(0));
                    result.Add(d);
                }

                return result;
            });
        }

        private static string ByteArrayToString(byte[] ba)
        {
            // Two lowercase hex digits per byte: the 16 bytes of a Guid give 32 characters, and a
            // byte 0x0A gives "0a".
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);

            return hex.ToString();
        }

        private T Deserialize<T>(byte[] bytes)
        {
            using (var mem = new MemoryStream(bytes))
                return ProtoSerializer.Deserialize<T>(mem);
        }


        public void Dispose()
        {
            _command.Dispose();
            _oldCommand.Dispose();
            _selectObjCommand.Dispose();
        }
    }
}
