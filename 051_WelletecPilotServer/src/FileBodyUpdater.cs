/*
 * Stores a file body in the SQLite files table as a protobuf blob keyed by its Id, through one
 * reused command. REPLACE INTO inserts a new row or overwrites the row with the same id, so
 * repeated updates for one id keep only the latest body.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.Core;
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class FileBodyUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;

        public FileBodyUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = @"REPLACE INTO [files] (id, data) VALUES (?, ?)" };
            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };

            // The id must be added before data because the placeholders are positional.
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
        }

        public void Update(DFileBody fileBody)
        {
            _paramId.Value = fileBody.Id;
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, fileBody);
                stream.Position = 0;
                // ToArray copies the serialized bytes, so the blob stays valid after the stream is
                // disposed.
                _paramData.Value = stream.ToArray();
            }
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
