/*
 * Loads the single metadata record, stored in row id 1, and decodes its binary data column from
 * protobuf into a DMetadata.
 */
using Welletec.Pilot.Common;
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector;

public class MetadataSelector : DisposableCommandBase
{
    private const string COMMAND = "SELECT data FROM metadata WHERE id = 1";

    public MetadataSelector(NpgsqlConnection connection) : base(connection, COMMAND)
    {
    }

    public async Task<DMetadata> SelectAsync()
    {
        await using var reader = await _command.ExecuteReaderAsync();

        // A missing row returns null; a present row whose value is not a byte array, such as a
        // database null, throws SqlNullValueException instead.
        if (!await reader.ReadAsync())
            return null;

        var ct = reader.GetValue(0) as byte[];
        if (ct == null)
            throw new SqlNullValueException();
            
        // The stream wraps the fetched array and starts at position zero, so deserialization reads
        // the whole value.
        using var ms = new MemoryStream(ct);
        return ProtoSerializer.Deserialize<DMetadata>(ms);
    }
}
