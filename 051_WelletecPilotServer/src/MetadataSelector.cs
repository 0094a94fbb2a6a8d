/*
 * Reads the single metadata row (id 1) from SQLite and deserializes its blob with ProtoSerializer
 * into a DMetadata. The command is created once without a connection of its own. On every call it
 * is passed, together with the read callback, to the pool's ExecuteCommandAsync, and Dispose
 * releases it.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server;

public class MetadataSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly SQLiteCommand _command;

    public MetadataSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;

        _command = new SQLiteCommand
        {
            CommandText =
                $@"SELECT data FROM [metadata] WHERE id = 1"
        };
    }

    public async Task<DMetadata> SelectAsync()
    {
        return await _connectionPool.ExecuteCommandAsync(_command, async () =>
        {
            using var reader = await _command.ExecuteReaderAsync();
            // An empty result yields null. A row whose data is not a byte array, such as a NULL
            // column, throws SqlNullValueException instead.
            if (!await reader.ReadAsync())
                return null;
            var value = reader.GetValue(0) as byte[];
            if (value == null)
                throw new System.Data.SqlTypes.SqlNullValueException();
            using var stream = new MemoryStream(value);
            return ProtoSerializer.Deserialize<DMetadata>(stream);
        });
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
