/*
 * Reusable SQLite commands over the objects table and the last_object_changeset table. Objects are
 * stored as a Guid id and a protobuf-serialized DObject blob. Each class prepares its command and
 * parameters once against a connection and rebinds the parameters per call. Calls on one instance
 * must therefore not overlap, and disposing the class disposes its commands. The paged selector
 * and its Enumerate extension stream the whole table in fixed batches ordered by id.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using SSQLite = System.Data.SQLite.SQLiteCommand;
using SSQLiteConnection=System.Data.SQLite.SQLiteConnection;
using SSQLiteDataReader = System.Data.SQLite.SQLiteDataReader;
using SSQLiteParameter = System.Data.SQLite.SQLiteParameter;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    internal class ObjectUpdater : System.IDisposable
    {
        private readonly SSQLite _command;
        private readonly SSQLiteParameter _paramId;
        private readonly SSQLiteParameter _paramData;

        public ObjectUpdater(SSQLiteConnection connection)
        {
            // The parameters are positional, so they must be added in the order id, then data.
            _command = new SSQLite(connection)
            {
                CommandText = "REPLACE INTO [objects] (id, data) VALUES (?, ?)"
            };

            _paramId = new SSQLiteParameter
            {
                DbType = System.Data.DbType.Guid
            };
            _paramData = new SSQLiteParameter { DbType = System.Data.DbType.Binary };

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
        }

        public void Update(INObject obj)
        {
            UpdateAsync(obj).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The id and the serialized blob are bound before the write runs. Writing an existing id
        /// overwrites that row's data.
        /// </summary>
        public async Task UpdateAsync(INObject obj)
        {
            _paramId.Value = obj.Id;
            
            using (var stream = new MemoryStream())
            {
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

    internal class ObjectSelector : System.IDisposable
    {
        private readonly SSQLite _command;
        private readonly SSQLiteParameter _paramId;

        public ObjectSelector(SSQLiteConnection connection)
        {
            _command = new SSQLite(connection)
            {
                CommandText = "SELECT data FROM [objects] WHERE id = ?"
            };

            _paramId = new SSQLiteParameter
            {
                DbType = System.Data.DbType.Guid
            };
            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// Returns null when no row has that id. It throws SqlNullValueException when the data
        /// column is not a byte array.
        /// </summary>
        public async Task<DObject> SelectAsync(Guid id)
        {
            _paramId.Value = id;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync()) return null;
                var bytes = reader.GetValue(0) as byte[];
                if (bytes == null) throw new SqlNullValueException();
                using (var stream = new MemoryStream(bytes))
                {
                    return ProtoSerializer.Deserialize<DObject>(stream);
                }
            }
        }

        public DObject Select(Guid id)
        {
            return SelectAsync(id).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    internal class ObjectsCountSelector : System.IDisposable
    {
        private readonly SSQLite _command;

        public ObjectsCountSelector(SSQLiteConnection connection)
        {
            _command = new SSQLite(connection)
            {
                CommandText = "SELECT COUNT(1) FROM [objects]"
            };
        }

        /// <summary>
        /// COUNT always yields exactly one row, so reading the first row without checking its
        /// result is enough.
        /// </summary>
        public long Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                reader.Read();
                return reader.GetInt64(0);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    internal class ObjectDeletor : System.IDisposable
    {
        private readonly SSQLite _command;
        private readonly SSQLiteParameter _paramId;

        public ObjectDeletor(SSQLiteConnection connection)
        {
            _command = new SSQLite(connection)
            {
                CommandText = "DELETE FROM [objects] WHERE id = ?"
            };

            _paramId = new SSQLiteParameter
            {
                DbType = System.Data.DbType.Guid
            };

            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// Deleting an id that is not present affects no rows and raises no error.
        /// </summary>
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

    internal class ObjectsAllGuidsSelector : IObjectsGuidsSelector
    {
        private readonly SSQLite _command;

        public ObjectsAllGuidsSelector(SSQLiteConnection connection)
        {
            _command = new SSQLite(connection)
            {
                CommandText = "SELECT id FROM [objects] ORDER BY id"
            };
        }

        /// <summary>
        /// Reads all ids into memory, sorted by id.
        /// </summary>
        public async Task<IReadOnlyList<Guid>> SelectAsync()
        {
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<Guid>();
                
                while (await reader.ReadAsync()) result.Add(reader.GetGuid(0));
                
                return result;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    public static class ObjectsAllSelectorLimitExtensions
    {
        private const int BATCH_SIZE = 10000;

        /// <summary>
        /// Lazy, and each batch blocks the caller until it arrives. Pages go forward 10000 rows at
        /// a time until an empty page comes back. With 25000 rows, the four queries use offsets 0,
        /// 10000 and 20000, returning 10000, 10000 and 5000 objects, and then 30000, which returns
        /// none.
        /// </summary>
        public static IEnumerable<DObject> Enumerate(this IObjectsAllSelectorLimit selector, CancellationToken ct)
        {
            var offset = 0;
            while (true)
            {
                var selectedObjects = selector.SelectAsync(BATCH_SIZE, offset, ct).GetAwaiter().GetResult().ToArray();
                
                if (!selectedObjects.Any())
                {
                    break;
                }
                
                foreach (var obj in selectedObjects)
                {
                    yield return obj;
                }

                offset += BATCH_SIZE;
            }
        }
    }

    internal class ObjectsAllSelector : System.IDisposable
    {
        private readonly SSQLite _command;

        public ObjectsAllSelector(SSQLiteConnection connection)
        {
            _command = new SSQLite(connection)
            {
                CommandText = "SELECT data FROM [objects]"
            };
        }

        /// <summary>
        /// The reader opens on the first MoveNext and closes when enumeration ends or the
        /// enumerator is disposed, so the caller must finish or dispose it. A data value that is
        /// not a byte array makes the cast throw.
        /// </summary>
        public IEnumerable<DObject> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read()) yield return Deserialize((byte[])reader.GetValue(0));
            }
        }

        private DObject Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DObject>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    internal class ObjectsAllSelectorLimit : IObjectsAllSelectorLimit, System.IDisposable
    {
        private readonly SSQLite _command;
        private readonly SSQLiteParameter _paramLimit;
        private readonly SSQLiteParameter _paramOffset;
        private readonly SSQLite _selectObjCommand;

        public ObjectsAllSelectorLimit(SSQLiteConnection connection)
        {
            // ORDER BY id keeps page boundaries stable between calls while the table is unchanged.
            _command = new SSQLite(connection)
            {
                CommandText = "SELECT data FROM [objects] ORDER BY id LIMIT ? OFFSET ?"
            };

            _paramLimit = new SSQLiteParameter { DbType = System.Data.DbType.Int32 };
            _paramOffset = new SSQLiteParameter { DbType = System.Data.DbType.Int64 };
            
            _command.Parameters.Add(_paramLimit);
            _command.Parameters.Add(_paramOffset);

            _selectObjCommand = new SSQLite(connection)
            {
                CommandText = " SELECT data FROM [objects] WHERE id IN "
            };
        }

        /// <summary>
        /// The token is checked both by the reader and before each row is deserialized, so
        /// cancellation can stop a page partway through.
        /// </summary>
        public async Task<IReadOnlyList<DObject>> SelectAsync(int limit, int offset, CancellationToken ct)
        {
            _paramLimit.Value = limit;
            _paramOffset.Value = offset;

            using (var reader = await _command.ExecuteReaderAsync(ct))
            {
                var result = new List<DObject>();

                while (await reader.ReadAsync(ct))
                {
                    ct.ThrowIfCancellationRequested();
                    result.Add(Deserialize((byte[])reader.GetValue(0)));
                }

                return result;
            }
        }

        /// <summary>
        /// Each id becomes a hex blob literal such as x'…' made from the 16 bytes of
        /// Guid.ToByteArray. It therefore matches ids stored as those bytes, and the statement text
        /// is rebuilt on every call.
        /// </summary>
        public async Task<IReadOnlyList<DObject>> SelectAsync(IReadOnlyList<Guid> ids)
        {
            var commandText = " SELECT data FROM [objects] WHERE " +
                              $" id IN (x'{string.Join("',x'", ids.Select(x => ByteArrayToString(x.ToByteArray())))}')";
            _selectObjCommand.CommandText = commandText;

            using (var reader = await _selectObjCommand.ExecuteReaderAsync())
            {
                var result = new List<DObject>();
                while (await reader.ReadAsync()) result.Add(Deserialize((byte[])reader.GetValue(0)));
                return result;
            }
        }


        /// <summary>
        /// Two lowercase hex digits per byte: 10 becomes "0a" and 255 becomes "ff", so 16 Guid
        /// bytes give 32 characters.
        /// </summary>
        private static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        private DObject Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DObject>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
            _selectObjCommand.Dispose();
        }
    }

    internal class LastObjectChangesetUpdater : System.IDisposable
    {
        private readonly SSQLite _command;

        private readonly SSQLiteParameter _paramObjId;
        private readonly SSQLiteParameter _paramId;
        private readonly SSQLiteParameter _paramForce;

        public LastObjectChangesetUpdater(SSQLiteConnection connection)
        {
            // The row is written only if force is set or no row for the object holds a newer
            // changeset. For example, with 10 stored, 7 is skipped, while 10 or 12 is written.
            // With force, the value is written regardless.
            _command = new SSQLite(connection)
            {
                CommandText = @"REPLACE INTO [last_object_changeset] (object_id, changeset_id) 
                              select @objid, @id  WHERE @force = 1 OR NOT EXISTS 
                                    (SELECT [changeset_id] 
                                     FROM [last_object_changeset] 
                                     WHERE [object_id] = @objid AND [changeset_id] > @id);"
            };

            _paramObjId = new SSQLiteParameter { DbType = System.Data.DbType.Guid, ParameterName = "@objid" };
            _paramId = new SSQLiteParameter { DbType = System.Data.DbType.Int64, ParameterName = "@id" };
            _paramForce = new SSQLiteParameter { DbType = System.Data.DbType.Boolean, ParameterName = "@force" };
            _command.Parameters.Add(_paramObjId);
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramForce);
        }

        /// <summary>
        /// Named parameters are used here, so unlike the positional commands their order of
        /// addition does not matter.
        /// </summary>
        public void Update(long changesetId, Guid objectId, bool force = false)
        {
            _paramId.Value = changesetId;
            _paramObjId.Value = objectId;
            _paramForce.Value = force;
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
