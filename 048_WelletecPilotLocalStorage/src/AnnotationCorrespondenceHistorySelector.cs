/*
 * Reads the history stored under one annotation Guid and decodes each stored blob back into a
 * DAnnotationCorrespondenceHistory with ProtoSerializer. The command and parameter are built in
 * the constructor and reused by every Select, so one instance serves one query at a time. Dispose
 * releases the command.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class AnnotationCorrespondenceHistorySelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramIdentity;

        public AnnotationCorrespondenceHistorySelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT data FROM [annotationCorrespondenceHistory] WHERE [key] = ?"
            };

            _paramIdentity = new SQLiteParameter { DbType = System.Data.DbType.Guid };
            _command.Parameters.Add(_paramIdentity);
        }

        /// <summary>
        /// This is an iterator: the parameter is set and the query runs only when enumeration
        /// starts. The reader stays open until enumeration ends or the enumerator is disposed, and
        /// a key with no rows yields an empty sequence.
        /// </summary>
        public IEnumerable<DAnnotationCorrespondenceHistory> Select(Guid annotationId)
        {
            _paramIdentity.Value = annotationId;
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                    yield return Deserialize((byte[])reader.GetValue(0));
            }
        }

        private DAnnotationCorrespondenceHistory Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DAnnotationCorrespondenceHistory>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
