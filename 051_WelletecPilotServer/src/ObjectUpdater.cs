/*
 * Writes, reads, counts and deletes rows of the objects table. Each row holds a ProtoSerializer
 * blob of an object plus a last_change marker kept in its own column. Writers take a
 * SQLiteConnection directly, while readers build their command without one and run through the
 * connection pool. ObjectUpdater's updates are optimistic: it only overwrites a row whose
 * last_change still equals the value the caller passes in, and it reports a miss as
 * ConcurrentObjectChangeException.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    internal class ObjectUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;

        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;
        private readonly SQLiteParameter _paramPreviousLastChange;

        public ObjectUpdater(SQLiteConnection connection)
        {
            // Upsert: a new id is inserted. An existing id is updated only when its stored
            // last_change equals @previous_last_change; otherwise the conflict leaves the row
            // untouched. The statement never writes last_change itself.
            _command = new SQLiteCommand(connection) { CommandText = "INSERT INTO objects (id, data) " +
                                                                    "VALUES (@id, @data) " +
                                                                    "ON CONFLICT(id) " +
                                                                    "DO UPDATE SET data = excluded.data " +
                                                                    "WHERE objects.last_change = @previous_last_change;" };

            _paramId = new SQLiteParameter() { DbType = DbType.Guid, ParameterName = "@id"};
            _paramData = new SQLiteParameter() { DbType = DbType.Binary, ParameterName = "@data"};
            _paramPreviousLastChange = new SQLiteParameter() { DbType = DbType.Int64, ParameterName = "@previous_last_change" };

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramPreviousLastChange);
        }

        /// <summary>
        /// Passes 0 as the expected last_change. A new id is inserted, and an existing row is
        /// overwritten only if its last_change is 0; otherwise the call throws.
        /// </summary>
        public async Task CreateAsync(INObject obj)
        {
            await UpdateAsync(obj, 0);
        }

        public async Task UpdateAsync(INObject obj, long previousLastChange)
        {
            _paramId.Value = obj.Id;
            _paramPreviousLastChange.Value = previousLastChange;

            using (var memory = new MemoryStream())
            {
                // Only obj.Dto is serialized into data. The id and the concurrency check travel as
                // separate parameters.
                ProtoSerializer.Serialize(memory, obj.Dto);
                memory.Position = 0;
                _paramData.Value = memory.ToArray();
            }

            await _command.ExecuteNonQueryAsync();

            // Zero changed rows means the conflict branch's WHERE failed. Example: stored
            // last_change 7 with previousLastChange 7 updates the row; with 6, nothing changes and
            // the exception is thrown.
            if (_command.Connection.Changes == 0)
            {
                throw new ConcurrentObjectChangeException();
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    internal class ObjectSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        private readonly SQLiteParameter _paramId;

        public ObjectSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand { CommandText = "SELECT data, last_change FROM [objects] WHERE id = ?" };

            _paramId = new SQLiteParameter { DbType = DbType.Guid };

            _command.Parameters.Add(_paramId);
        }

        public async Task<DObject> SelectAsync(Guid id)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramId.Value = id;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    // An id with no row yields null rather than an exception.
                    if (!await reader.ReadAsync())
                    {
                        return null;
                    }

                    var bytes = reader.GetValue(0) as byte[];
                    // A NULL data column, or a value that is not a blob, is rejected instead of
                    // being deserialized.
                    if (bytes == null)
                    {
                        throw new SqlNullValueException();
                    }
                    using (var memory = new MemoryStream(bytes))
                    {
                        var obj = ProtoSerializer.Deserialize<DObject>(memory);
                        // LastChange is taken from the last_change column, overriding whatever the
                        // decoded blob carried.
                        obj.LastChange = reader.GetInt64(1);
                        return obj;
                    }
                }
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    public class ObjectsCountSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        public ObjectsCountSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand { CommandText = "SELECT COUNT(1) FROM [objects]" };
        }

        public async Task<long> SelectAsync()
        {
            return await _connectionPool.ExecuteCommand(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    // COUNT always returns exactly one row, so the result of ReadAsync needs no
                    // check.
                    await reader.ReadAsync();
                    return reader.GetInt64(0);
                }
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    internal class ObjectDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;

        private readonly SQLiteParameter _paramId;

        public ObjectDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "DELETE FROM [objects] WHERE id = ?" };

            _paramId = new SQLiteParameter { DbType = DbType.Guid };

            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// Deleting an id that has no row changes nothing and raises no error, because the change
        /// count is not checked here.
        /// </summary>
        public async Task DeleteAsync(Guid id)
        {
            _paramId.Value = id;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

}
