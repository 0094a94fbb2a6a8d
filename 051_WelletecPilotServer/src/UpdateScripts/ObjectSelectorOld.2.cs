/*
 * Reads and writes serialized objects in the objects table, one row per id. ObjectUpdaterOld binds
 * a REPLACE statement to one connection and rewrites a row from an object's Dto. ObjectSelectorOld
 * runs a SELECT through a connection pool and turns the stored bytes back into a DObject. Each
 * class keeps one command and its parameters for its whole lifetime, so every call overwrites the
 * parameter values before executing and two calls must not run on the same instance at once.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class ObjectUpdaterOld : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;

        public ObjectUpdaterOld(SQLiteConnection connection)
        {
            // The ? placeholders are positional, so the id parameter must be added before the data
            // parameter. REPLACE removes an existing row with the same id before inserting, so
            // columns not listed here, such as last_change, fall back to their defaults.
            _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [objects] (id, data) VALUES (?, ?)" };
            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
        }

        public async Task UpdateAsync(INObject obj)
        {
            _paramId.Value = obj.Id;
            using (var mem = new MemoryStream())
            {
                ProtoSerializer.Serialize(mem, obj.Dto);
                mem.Position = 0;
                // ToArray copies the whole buffer whatever Position is.
                _paramData.Value = mem.ToArray();
            }

            await _command.ExecuteNonQueryAsync();
        }     
        
        public void Dispose()
        {
            _command.Dispose();
        }
    }

        internal class ObjectSelectorOld : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public ObjectSelectorOld(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The command is built without a connection; the pool's ExecuteCommandAsync receives
            // it together with the work that executes it.
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [objects] WHERE id = ?" };
            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        public async Task<DObject> SelectAsync(Guid id)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramId.Value = id;
                using var reader = await _command.ExecuteReaderAsync();
                // No row for the id gives null rather than an exception.
                if (!await reader.ReadAsync())
                {
                    return null;
                }

                // A NULL data cell reads as DBNull, not byte[], and is reported as
                // SqlNullValueException.
                if (!(reader.GetValue(0) is byte[] bytes))
                {
                    throw new SqlNullValueException();
                }

                using var mem = new MemoryStream(bytes);
                return ProtoSerializer.Deserialize<DObject>(mem);
            });
        }
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
