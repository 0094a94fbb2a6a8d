/*
 * Reads the inheritable access lists stored as ProtoSerializer blobs in interitable_access, either
 * for one object or for the whole table. Each selector holds one reused command and runs it
 * through the connection pool's ExecuteCommandAsync. The callback reads the rows and deserializes
 * them. The per-object selector returns null when no row exists, while the all-rows selector
 * builds a dictionary keyed by object id.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    internal class InheritableAccessSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public InheritableAccessSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText = "SELECT access FROM [interitable_access] WHERE object_id = ?"
            };

            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramId);
        }
                
        public Task<List<AccessRecord>> SelectAsync(Guid id)
        {
            return _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramId.Value = id;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    // No row means no stored list for the object, and the result is null. Only the
                    // first row is read, even if more rows match.
                    if (!await reader.ReadAsync())
                        return null;

                    var bytes = reader.GetValue(0) as byte[];
                    // A row whose access value is NULL or is not a byte array throws
                    // SqlNullValueException instead of giving an empty list.
                    if (bytes == null)
                        throw new SqlNullValueException();

                    using (var stream = new MemoryStream(bytes))
                    {
                        return ProtoSerializer.Deserialize<List<AccessRecord>>(stream);
                    }
                }
            });
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            _command.Dispose();
        }

        #endregion
    }

    public class InheritableAccessAllSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        public InheritableAccessAllSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand { CommandText = "SELECT [object_id], [access] FROM [interitable_access]" };
        }

        public async Task<System.Collections.Concurrent.ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>>> SelectAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new System.Collections.Concurrent.ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>>();
                    // Each row becomes one dictionary entry. If an object_id repeats, the indexer
                    // assignment keeps the last row read, where Add would throw.
                    while (await reader.ReadAsync())
                    {
                        var objectId = (Guid)reader["object_id"];
                        // A NULL access value fails this byte[] cast, in contrast to the explicit
                        // null check in InheritableAccessSelector.
                        using (var stream = new MemoryStream((byte[])reader["access"]))
                        {
                            result[objectId] = ProtoSerializer.Deserialize<List<AccessRecord>>(stream);
                        }
                    }

                    return result;
                }
            });
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            _command?.Dispose();
        }

        #endregion
    }
}
