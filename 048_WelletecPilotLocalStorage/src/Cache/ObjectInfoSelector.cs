/*
 * Stores and loads per-object and per-file records in SQLite, one small disposable class per
 * statement over the objectinfo, fileinfo and awaiting_for_commit tables. Each class builds its
 * command and parameter objects once in the constructor on a connection the caller supplies, and
 * each call overwrites the parameter values and runs the same command again. Overlapping calls on
 * one instance would therefore overwrite each other's values. Records in objectinfo and fileinfo
 * are kept as a protobuf blob in the data column: updaters serialize with ProtoSerializer, and
 * selectors deserialize the same type back. Disposing an instance releases its command but leaves
 * the connection open for its owner.
 */
using System.Data.SQLite;
using System.IO;
using System;
using Welletec.Pilot.DataClasses;
using System.Data.SqlTypes;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage.Cache
{
    /// <summary>
    /// Loads one object info record by id from the objectinfo table.
    /// </summary>
    class ObjectInfoSelector : IDisposable
    {
        /// <summary>
        /// Built once and reused by every Select call, so the SQL is not rebuilt per lookup.
        /// </summary>
        private readonly SQLiteCommand _command;
        /// <summary>
        /// Positional parameter bound to the single ? placeholder; Select overwrites its Value on
        /// each call.
        /// </summary>
        private readonly SQLiteParameter _paramId;

        /// <summary>
        /// The connection must be open by the time Select runs, and it stays owned by the caller.
        /// </summary>
        public ObjectInfoSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"SELECT data FROM [objectinfo] WHERE id = ?",
            };

            _paramId = new SQLiteParameter() { DbType = System.Data.DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// Returns null when no row has this id, and reads only the first row if several match.
        /// Throws SqlNullValueException when the row exists but its data column is NULL or not a
        /// blob, because the as cast yields null for any value that is not a byte array.
        /// </summary>
        public DPilotStorageObjectInfo Select(Guid id)
        {
            _paramId.Value = id;

            using (var r = _command.ExecuteReader())
            {
                if (!r.Read())
                    return null;

                var data = r.GetValue(0) as byte[];
                if (data == null)
                    throw new SqlNullValueException();

                // The blob is wrapped in a stream because the deserializer reads from a stream,
                // not from an array.
                using (var stream = new MemoryStream(data))
                {
                    return ProtoSerializer.Deserialize<DPilotStorageObjectInfo>(stream);
                }    
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Writes one object info record, keyed by the id passed in rather than by any id inside the
    /// record.
    /// </summary>
    class ObjectInfoUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;

        public ObjectInfoUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"REPLACE INTO [objectinfo] (id, data) VALUES (?, ?)"
            }; 
            
            _paramId = new SQLiteParameter() { DbType = System.Data.DbType.Guid };
            _paramData = new SQLiteParameter() { DbType = System.Data.DbType.Binary };
            
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
        }

        /// <summary>
        /// Serializes obj into a fresh stream, copies the bytes into the data parameter, then runs
        /// the REPLACE. SQLite's REPLACE deletes any row that conflicts on a unique key before
        /// inserting, so with a unique id a second call for the same id overwrites the first
        /// record.
        /// </summary>
        public void Update(DPilotStorageObjectInfo obj, Guid objId)
        {
            _paramId.Value = objId;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, obj);
                stream.Position = 0;

                // ToArray returns a new array, so the parameter keeps valid bytes after the using
                // block disposes the stream.
                _paramData.Value = stream.ToArray();
            }

            // Runs after the stream is disposed, which works because the parameter holds its own
            // copy of the bytes.
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Loads every file info record in one pass.
    /// </summary>
    class FileInfoAllSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public FileInfoAllSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"SELECT data FROM [fileinfo]",
            };
        }

        /// <summary>
        /// Returns an empty list for an empty table. Row order is whatever SQLite yields, since the
        /// query has no ORDER BY. A single NULL or non-blob data value throws and discards
        /// everything read so far.
        /// </summary>
        public System.Collections.Generic.List<DPilotStorageFileInfo> Select()
        {
            var result = new System.Collections.Generic.List<DPilotStorageFileInfo>();

            using (var r = _command.ExecuteReader())
            {
                while (r.Read())
                {
                    var data = r.GetValue(0) as byte[];
                    if (data == null)
                        throw new SqlNullValueException();

                    using (var stream = new MemoryStream(data))
                    {
                        result.Add(ProtoSerializer.Deserialize<DPilotStorageFileInfo>(stream));
                    }
                }
            }

            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Loads one file info record by id, with the same null-on-missing and throw-on-NULL-data rules
    /// as the object info selector.
    /// </summary>
    class FileInfoSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public FileInfoSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"SELECT data FROM [fileinfo] WHERE id = ?",
            };

            _paramId = new SQLiteParameter() { DbType = System.Data.DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        public DPilotStorageFileInfo Select(Guid id)
        {
            _paramId.Value = id;

            using (var r = _command.ExecuteReader())
            {
                if (!r.Read())
                    return null;

                var data = r.GetValue(0) as byte[];
                if (data == null)
                    throw new SqlNullValueException();

                using (var stream = new MemoryStream(data))
                {
                    return ProtoSerializer.Deserialize<DPilotStorageFileInfo>(stream);
                }
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Writes one file info record under fileId through REPLACE, serializing it the same way as the
    /// object info updater.
    /// </summary>
    class FileInfoUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;

        public FileInfoUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"REPLACE INTO [fileinfo] (id, data) VALUES (?, ?)"
            }; 
            
            _paramId = new SQLiteParameter() { DbType = System.Data.DbType.Guid };
            _paramData = new SQLiteParameter() { DbType = System.Data.DbType.Binary };
            
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
        }

        public void Update(DPilotStorageFileInfo obj, Guid fileId)
        {
            _paramId.Value = fileId;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, obj);
                stream.Position = 0;

                _paramData.Value = stream.ToArray();
            }

            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Removes one file info row by id. An id with no row deletes nothing and raises no error,
    /// because the affected-row count is ignored.
    /// </summary>
    class FileInfoDeletor
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public FileInfoDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"DELETE FROM [fileinfo] WHERE id = ?",
            };

            _paramId = new SQLiteParameter() { DbType = System.Data.DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        internal void Delete(Guid fileId)
        {
            _paramId.Value = fileId;
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Empties the whole objectinfo table unconditionally; the statement has no parameters.
    /// </summary>
    class ObjectInfoAllDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;

        public ObjectInfoAllDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"DELETE FROM [objectinfo]",
            };
        }

        public void Delete()
        {
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Empties the whole fileinfo table unconditionally.
    /// </summary>
    class FileInfoAllDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;

        public FileInfoAllDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"DELETE FROM [fileinfo]",
            };
        }

        public void Delete()
        {
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Records an id in awaiting_for_commit; the table gets only an id column, no payload.
    /// </summary>
    class AwaitingForCommitUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public AwaitingForCommitUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"REPLACE INTO [awaiting_for_commit] (id) VALUES (?)"
            };

            _paramId = new SQLiteParameter() { DbType = System.Data.DbType.Guid };

            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// With a unique id column, repeating the same id leaves a single row, because REPLACE
        /// removes the conflicting row first.
        /// </summary>
        public void Update(Guid objId)
        {
            _paramId.Value = objId;
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Removes one id from awaiting_for_commit; an absent id deletes nothing.
    /// </summary>
    class AwaitingForCommitDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public AwaitingForCommitDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"DELETE FROM [awaiting_for_commit] WHERE id = ?",
            };

            _paramId = new SQLiteParameter() { DbType = System.Data.DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        public void Delete(Guid id)
        {
            _paramId.Value = id;
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
