/*
 * Writes an object back to the objects table. UpdateAsync stores the id and the
 * protobuf-serialized Dto of an INObject through one prepared command, bound to the connection
 * given at construction.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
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
            // REPLACE INTO removes any existing row with the same primary-key id and then inserts,
            // so one call covers both insert and overwrite.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [objects] (id, data) VALUES (?, ?)"
            };
            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
        }

        public async Task UpdateAsync(INObject obj)
        {
            _paramId.Value = obj.Id;
            using (var stream = new MemoryStream())
            {
                // Only obj.Dto is serialized. The bytes are copied out with ToArray before the
                // stream is disposed.
                ProtoSerializer.Serialize(stream, obj.Dto);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }
            await _command.ExecuteNonQueryAsync();
        }

      

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
