/*
 * Reads one protobuf-serialized file body from the SQLite files table by Guid id, reusing a single
 * command whose id parameter is reset on each call. A missing row gives null, while a row whose
 * data is not a byte array throws SqlNullValueException. The command is bound to the given
 * connection and is released by Dispose.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.IO;
using Welletec.Pilot.Core;
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class FileBodySelector: IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public FileBodySelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = @"SELECT data FROM [files] WHERE id = ?" };
            _paramId = new SQLiteParameter { DbType = DbType.Guid };

            _command.Parameters.Add(_paramId);
        }

        public DFileBody Select(Guid id)
        {
            // Each call overwrites the shared parameter, so the reused command always runs with
            // the latest id.
            _paramId.Value = id;
            using (var reader = _command.ExecuteReader())
            {
                if (!reader.Read())
                    return null;

                // The as cast turns a DBNull or any non-blob value into null.
                var data = reader.GetValue(0) as byte[];
                if (data == null) // this situation should not happend if database structure is ok
                    throw new SqlNullValueException();

                using (var stream = new MemoryStream(data))
                {
                    return Serializer.Deserialize<DFileBody>(stream);
                }
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
