/*
 * Stores a DMetadata as a protobuf blob in row id 1 of the metadata table, and REPLACE INTO
 * creates or overwrites that row. The command and its single binary parameter are built once on
 * the given connection and reused. Each UpdateAsync serializes the object, copies the bytes into
 * the parameter value and then executes the command.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class MetadataUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramData;

        public MetadataUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText =
                    $@"REPLACE INTO [metadata] (id, data) VALUES (1, ?)"
            };

            _paramData = new SQLiteParameter { DbType = DbType.Binary };
            _command.Parameters.Add(_paramData);
        }

        public async Task UpdateAsync(DMetadata obj)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, obj);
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
