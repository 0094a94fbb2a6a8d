/*
 * Writes one metadata object into SQLite. The constructor prepares a single REPLACE command with
 * one binary parameter. Each UpdateAsync call serializes the object with ProtoSerializer, puts the
 * bytes into that parameter and runs the command.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    internal class MetadataUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramData;

        public MetadataUpdater(SQLiteConnection connection)
        {
            // The id is fixed at 1, so each call overwrites the same single row instead of adding
            // rows.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [metadata] (id, data) VALUES (1, ?)"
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
            // Only the command is disposed here; the connection passed in stays with its owner.
            _command.Dispose();
        }
    }
}
