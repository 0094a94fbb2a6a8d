/*
 * Reads one row of the objects table by id and decodes its data blob into a DObject with
 * ProtoSerializer. The constructor prepares one parameterized command with no connection of its
 * own. Each SelectAsync call hands that command to the pool's ExecuteCommandAsync and sets the id
 * inside the callback.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;


namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class ObjectSelectorOld : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public ObjectSelectorOld(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText = "SELECT data FROM [objects] WHERE id = ?"
            };
            _paramId = new SQLiteParameter() { DbType = DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        public async Task<DObject> SelectAsync(Guid id)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                // The id parameter belongs to the shared command, so its value is set inside the
                // callback, just before the reader opens.
                _paramId.Value = id;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    // When no row matches, the method returns null rather than throwing.
                    if (! await reader.ReadAsync()) return null;
                       
                    // A data column that is not a byte array, such as NULL, throws
                    // SqlNullValueException.
                    if (!(reader.GetValue(0) is byte[] bytes)) throw new SqlNullValueException();
                    using (var stream = new MemoryStream(bytes))
                    {
                        var obj = ProtoSerializer.Deserialize<DObject>(stream);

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
}
