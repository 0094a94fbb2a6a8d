/*
 * Adds a last_change integer column to objects and fills it from each object's serialized data.
 * The script first alters the schema, creates an index and resets the changesets id sequence. It
 * then walks every object row in id order, in pages of 10,000, decoding each blob as
 * DObjectLastChange and writing the value back row by row. Both helpers run on the same
 * connection, and each page is read fully into a list before its updates are sent.
 */
using System.IO;
using Welletec.Pilot.Common;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;
using Npgsql;
using System;
using DObjectLastChange = Welletec.Pilot.Server.Core.UpdateScripts.S20260320_LastChange.DObjectLastChange;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

internal class S20260320_LastChange : DatabaseUpdateScript
{
    /// <summary>
    /// Existing rows get 0 from the default until the loop below overwrites them. setval with false
    /// makes the next nextval return MAX(id)+1: 42 when the highest changeset id is 41, or 1 on an
    /// empty table.
    /// </summary>
    private const string COMMAND = "ALTER TABLE objects ADD COLUMN IF NOT EXISTS last_change INTEGER NOT NULL DEFAULT 0; CREATE INDEX idx_objects_id_last_change ON objects(id, last_change); SELECT setval('changesets_id_seq', (SELECT COALESCE(MAX(id), 0) + 1 FROM changesets), false);";
    private static readonly ILog Logger = LogManager.GetLogger(typeof(S20260320_LastChange));
    public override int PragmaToVersion => 20260320;

    public override async Task UpdateAsync(NpgsqlConnection connection)
    {
        using (var command = new NpgsqlCommand(COMMAND, connection))
        {
            // Timeout in seconds for the schema batch, which works over the whole objects table.
            command.CommandTimeout = 300;
            await command.ExecuteNonQueryAsync();
        }
        
        using var objUpdater = new ObjectUpdaterWithLastChange(connection);
        using var storage = new ObjectsAllSelectorKeyset(connection);
        // Counts updated objects and drives the progress log at every 100,000th.
        int skip = 0;
        foreach (var obj in storage.Enumerate(batchSize: 10000, ct: CancellationToken.None))
        {
            // Writes the Id and LastChange decoded from the payload, not the id read from the
            // row's column.
            await objUpdater.UpdateAsync(obj.Id, obj.LastChange);
            skip++;
            if (skip % 100_000 == 0)
            {
                Logger.Debug($"{skip} objects processed");
            }
        }
        
        Logger.Debug($"Update script completed. {skip} objects processed");
    }
}

public class ObjectUpdaterWithLastChange: DisposableCommandBase
{
    private readonly NpgsqlParameter _paramId;
    private readonly NpgsqlParameter _paramLastChange;
    /// <summary>
    /// An id with no matching row updates nothing and raises no error.
    /// </summary>
    private const string COMMAND = " UPDATE objects SET last_change = @last_change where id = @id";

    public ObjectUpdaterWithLastChange(NpgsqlConnection connection) : base(connection, COMMAND)
    {
        _paramId = new NpgsqlParameter { DbType = System.Data.DbType.Guid, ParameterName = "@id" };
        // Bound as Int64 while the column is INTEGER, so each value must fit in 32 bits for
        // PostgreSQL to store it.
        _paramLastChange = new NpgsqlParameter { DbType = System.Data.DbType.Int64, ParameterName = "@last_change" };

        _command.Parameters.Add(_paramId);
        _command.Parameters.Add(_paramLastChange);
    }
    public async Task UpdateAsync(Guid objId, long lastChange)
    {
        _paramId.Value = objId;
        _paramLastChange.Value = lastChange;
        await _command.ExecuteNonQueryAsync();
    }
}

/// <summary>
/// Pages through all object rows by keyset. Each call returns up to limit rows whose id is greater
/// than the previous page's last id, so no offset scan is needed. One command is reused, and its
/// text is rebuilt on every call.
/// </summary>
public class ObjectsAllSelectorKeyset: IDisposable
{
    private readonly NpgsqlConnection _connection;
    private readonly NpgsqlCommand _command;
    private readonly NpgsqlParameter _paramLimit;
    private readonly NpgsqlParameter _paramLastId;

    private readonly string _baseQuery = @"
        SELECT id, data 
        FROM objects 
        {0}
        ORDER BY id 
        LIMIT @limit";

    public ObjectsAllSelectorKeyset(NpgsqlConnection connection)
    {
        _connection = connection;
        _command = new NpgsqlCommand { Connection = connection, CommandTimeout = 300 };
        _paramLimit = new NpgsqlParameter { DbType = System.Data.DbType.Int32, ParameterName = "@limit" };
        _paramLastId = new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Uuid, ParameterName = "@lastId" };
        
        _command.Parameters.Add(_paramLimit);
        _command.Parameters.Add(_paramLastId);
    }

    public async Task<IReadOnlyList<DObjectLastChange>> SelectAfterIdAsync(int limit, Guid? lastId, CancellationToken ct)
    {
        // The first page has no lower bound, and @lastId stays bound to DBNull while the query
        // text does not refer to it.
        var whereClause = lastId.HasValue ? "WHERE id > @lastId" : "";
        _command.CommandText = string.Format(_baseQuery, whereClause);
        _paramLimit.Value = limit;
        _paramLastId.Value = lastId.HasValue ? lastId.Value : DBNull.Value;

        using var reader = await _command.ExecuteReaderAsync(ct);
        var objects = new List<DObjectLastChange>();

        while (await reader.ReadAsync(ct))
        {
            ct.ThrowIfCancellationRequested();
            var id = reader.GetGuid(0);
            // A NULL data column would fail this cast with InvalidCastException.
            var bytes = (byte[])reader.GetValue(1);
            var obj = Deserialize(bytes);
            objects.Add(obj);
        }

        return objects;
    }
    
    private DObjectLastChange Deserialize(byte[] bytes)
    {
        using var stream = new MemoryStream(bytes);
        return ProtoSerializer.Deserialize<DObjectLastChange>(stream);
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}

public static class AllSelectorExt
{
    /// <summary>
    /// Turns the paged selector into one lazy sequence by blocking on each async page. The next
    /// page starts after the last Id of the current one. With batchSize 10,000 and 25,000 rows,
    /// pages of 10,000, 10,000 and 5,000 are read, then a fourth, empty page ends the loop.
    /// </summary>
    public static IEnumerable<DObjectLastChange> Enumerate(this ObjectsAllSelectorKeyset selector, int batchSize, CancellationToken ct)
    {
        Guid? lastId = null;
        
        while (true)
        {
            var batch = selector.SelectAfterIdAsync(batchSize, lastId, ct).GetAwaiter().GetResult();
            
            if (batch.Count == 0)
                yield break;

            foreach (var obj in batch)
            {
                yield return obj;
            }

            // Paging relies on the Id decoded from each payload matching its row's id column, so
            // the cursor follows the ORDER BY id sequence.
            lastId = batch[batch.Count - 1].Id;
        }
    }
}
