/*
 * Stores one protobuf-serialized metadata record in the metadata table's single row, id 1, on a
 * given SQLite connection. The updater overwrites that row and the selector reads it back. Each
 * class prepares its command once and reuses it, and it is disposed with the class.
 */
using System.Data.Common;
using System.Data.SqlTypes;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using SSQLite = System.Data.SQLite.SQLiteCommand;
using SSQLiteConnection=System.Data.SQLite.SQLiteConnection;
using SSQLiteDataReader = System.Data.SQLite.SQLiteDataReader;
using SSQLiteParameter = System.Data.SQLite.SQLiteParameter;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    internal class MetadataUpdater : System.IDisposable
    {
        private readonly SSQLite _command;
        private readonly SSQLiteParameter _paramData;

        public MetadataUpdater(SSQLiteConnection connection)
        {
            // The fixed id 1 keeps the table at one metadata row, which each update overwrites.
            _command = new SSQLite(connection)
            {
                CommandText = "REPLACE INTO [metadata] (id, data) VALUES (1, ?)"
            };

            _paramData = new SSQLiteParameter { DbType = System.Data.DbType.Binary };

            _command.Parameters.Add(_paramData);
        }

        /// <summary>
        /// The DTO is serialized into a byte array before the command runs, so the parameter holds
        /// a complete blob. The parameter is instance state, so a call must finish before the next
        /// one sets it again.
        /// </summary>
        public async Task UpdateAsync(INMetadata obj)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, obj.Dto);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }
            await _command.ExecuteNonQueryAsync();
        }

        public void Update(INMetadata obj)
        {
            // Blocks the calling thread until the asynchronous write completes.
            UpdateAsync(obj).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    internal class MetadataSelector : System.IDisposable
    {
        private readonly SSQLite _command;

        public MetadataSelector(SSQLiteConnection connection)
        {
            _command = new SSQLite(connection)
            {
                CommandText = "SELECT data FROM [metadata] WHERE id = 1"
            };
        }

        /// <summary>
        /// Returns null when no metadata row exists yet. It throws SqlNullValueException when the
        /// row exists but its data column does not hold a byte array.
        /// </summary>
        public DMetadata Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                if (!reader.Read()) return null;
                var bytes = reader.GetValue(0) as byte[];
                if (bytes == null) throw new SqlNullValueException();
                using (var stream = new MemoryStream(bytes))
                {
                    return ProtoSerializer.Deserialize<DMetadata>(stream);
                }
            }
        }
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
