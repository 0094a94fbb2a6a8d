/*
 * Reads one object row by id and turns its stored bytes back into a DObject. The constructor binds
 * a single Guid parameter to a fixed query once. Each SelectAsync call only swaps that parameter's
 * value before running the same command, so one instance can serve many lookups in turn but not
 * overlapping ones.
 */
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Npgsql;
using System.Data;
using System.Data.SqlTypes;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

public class ObjectSelectorOld : DisposableCommandBase
{
    private readonly NpgsqlParameter _paramId;
    private const string COMMAND = "SELECT data FROM objects WHERE id = @id";

    public ObjectSelectorOld(NpgsqlConnection connection) : base(connection, COMMAND)
    {
        _paramId = new NpgsqlParameter { DbType = System.Data.DbType.Guid, ParameterName = "@id" };

        _command.Parameters.Add(_paramId);
    }

    public async Task<DObject> SelectAsync(Guid id)
    {
        _paramId.Value = id;
        
        try
        {
            using var reader = await _command.ExecuteReaderAsync();
            if (!await reader.ReadAsync())
                return null;

            // A data column that is not a byte array, such as a database NULL, raises
            // SqlNullValueException. Only a missing row returns null.
            var raw = reader.GetValue(0) as byte[] ?? throw new SqlNullValueException();
            using var stream = new MemoryStream(raw);
            return ProtoSerializer.Deserialize<DObject>(stream);
        }
        catch (OperationCanceledException e)
        {
            // The cancellation is written to the console and then rethrown unchanged, so callers
            // still see it.
            Console.WriteLine(e.ToString());
            throw;
        }
    }
}
