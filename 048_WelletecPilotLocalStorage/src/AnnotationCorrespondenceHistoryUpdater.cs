/*
 * Writes an annotation's read history into [annotationCorrespondenceHistory] under its
 * AnnotationId, with the Dto serialized by ProtoSerializer into a blob.
 * AnnotationCorrespondenceHistorySelector decodes these blobs back into
 * DAnnotationCorrespondenceHistory. INSERT OR REPLACE overwrites a row that clashes on a unique
 * key instead of failing.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class AnnotationCorrespondenceHistoryUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramIdentity;
        private readonly SQLiteParameter _paramData;

        public AnnotationCorrespondenceHistoryUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "INSERT OR REPLACE INTO [annotationCorrespondenceHistory] (key, data) VALUES (?, ?)"
            };
            _paramIdentity = new SQLiteParameter { DbType = System.Data.DbType.Guid };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };

            _command.Parameters.Add(_paramIdentity);
            _command.Parameters.Add(_paramData);
        }

        public void Update(INAnnotationReadHistory history)
        {
            _paramIdentity.Value = history.AnnotationId;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, history.Dto);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }
            // The statement runs only after both parameters are bound, so if serialization throws,
            // the stored row is left unchanged.
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
