/*
 * Writes an object's serialized form to the objects table, inserting a new row or replacing the
 * data of the row with the same id. Both parameters are created once in the constructor and
 * refilled on every UpdateAsync call, so calls on one instance must run one after another.
 */
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

public class ObjectUpdaterOld : DisposableCommandBase
{
    private readonly NpgsqlParameter _paramId;
    private readonly NpgsqlParameter _paramData;
    private const string COMMAND = "INSERT INTO objects (id, data) VALUES (@id, @data) ON CONFLICT (id) DO UPDATE SET data = excluded.data";

    public ObjectUpdaterOld(NpgsqlConnection connection) : base(connection, COMMAND)
    {
        _paramId = new NpgsqlParameter { DbType = System.Data.DbType.Guid, ParameterName = "@id" };
        _paramData = new NpgsqlParameter { DbType = System.Data.DbType.Binary, ParameterName = "@data" };

        _command.Parameters.Add(_paramId);
        _command.Parameters.Add(_paramData);
    }

    public async Task UpdateAsync(INObject obj)
    {
        _paramId.Value = obj.Id;
        using (var stream = new MemoryStream())
        {
            // Only obj.Dto goes into the blob, while the id is written separately to the key
            // column.
            ProtoSerializer.Serialize(stream, obj.Dto);
            stream.Position = 0;
            _paramData.Value = stream.ToArray();
        };

        await _command.ExecuteNonQueryAsync();
    }
}
