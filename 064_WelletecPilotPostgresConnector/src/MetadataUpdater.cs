/*
 * Stores the metadata record as protobuf bytes in row 1 of the metadata table, the row
 * MetadataSelector reads. The row is created on first use and its data is overwritten after that.
 */
using Welletec.Pilot.Common;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector;

public class MetadataUpdater : DisposableCommandBase
{
    private readonly NpgsqlParameter _paramData;
    
    private const string COMMAND = "INSERT INTO metadata (id, data) VALUES (1, @data) " +
                                   "ON CONFLICT (id) DO UPDATE SET id = excluded.id, data = @data";

    public MetadataUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
    {
        _paramData = new NpgsqlParameter { DbType = DbType.Binary };
        _paramData.ParameterName = "@data";
        _command.Parameters.Add(_paramData);
    }

    public async Task UpdateAsync(INMetadata obj)
    {
        // The bytes are taken from the stream before it is disposed; ToArray copies the full
        // content whatever Position is.
        using (var ms = new MemoryStream())
        {
            ProtoSerializer.Serialize(ms, obj.Dto);
            ms.Position = 0;
            _paramData.Value = ms.ToArray();
        }
        await _command.ExecuteNonQueryAsync();
    }
}
