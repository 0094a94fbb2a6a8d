/*
 * Adds a last_change column to objects, rebuilds the changesets table with an autoincrement key,
 * then fills last_change for every object. The schema script runs first; afterwards the core
 * script pulls objects lazily in pages and writes each computed value through a single reused
 * UPDATE command.
 */
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

class S20260320_LastChange : DatabaseUpdateScript
{
    public override int PragmaToVersion => 20260320;
    /// <summary>
    /// The rebuild copies rows with SELECT *, which matches by position, so the old changesets
    /// table must have its columns in the order id, data, identity. Existing objects start with
    /// last_change 0 until the update fills them in.
    /// </summary>
    private const string COMMAND = """
ALTER TABLE objects ADD COLUMN last_change INTEGER NOT NULL DEFAULT (0);
CREATE INDEX idx_objects_id_last_change ON objects(id, last_change);
CREATE TABLE changesets_new (
   id INTEGER PRIMARY KEY AUTOINCREMENT,  
   data BLOB,
   identity GUID
);
INSERT INTO changesets_new SELECT * FROM changesets;
DROP TABLE changesets;
ALTER TABLE changesets_new RENAME TO changesets;
CREATE INDEX changesets_identity_index ON changesets(identity);
""";

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using (var command = new SQLiteCommand(COMMAND, connection))
        {
            // Timeout in seconds, raised because the copy and indexing can take long on large
            // tables.
            command.CommandTimeout = 300;
            await command.ExecuteNonQueryAsync();
        }
        
        using var lastChangeUpdater = new LastChangeUpdater(connection);
        using var storage = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool());
        await Core.UpdateScripts.S20260320_LastChange.UpdateAsync(() => SelectByLastId(storage, CancellationToken.None),
            (id, lastChange) => lastChangeUpdater.UpdateAsync(id, lastChange));
    }
    
    /// <summary>
    /// Yields all objects in pages of 10000, passing the last yielded Id to ask for the next page
    /// and stopping at the first empty page; 25000 objects take four queries: 10000, 10000, 5000,
    /// then 0.
    /// </summary>
    public static IEnumerable<Core.UpdateScripts.S20260320_LastChange.DObjectLastChange> SelectByLastId(ObjectsAllSelectorLimitOld selector, CancellationToken ct)
    {
        Guid? lastId = null;
        while (true)
        {
            // An iterator method cannot await, so each page is fetched by blocking on the task.
            var objectsLastChange = selector.SelectByLastIdAsync(10000, lastId, ct).GetAwaiter().GetResult();
            if (objectsLastChange.Count == 0)
                break;
            
            foreach (var obj in objectsLastChange)
            {
                yield return obj;
                lastId = obj.Id;
            }
        }
    }
}

/// <summary>
/// Sets last_change for one object per call; an id with no matching row updates nothing and raises
/// no error.
/// </summary>
internal class LastChangeUpdater : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramId;
    private readonly SQLiteParameter _paramLastChange;

    public LastChangeUpdater(SQLiteConnection connection)
    {
        _command = new SQLiteCommand(connection) { CommandText = "UPDATE objects set last_change = @last_change WHERE id = @id;" };
        _paramId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id"};
        _paramLastChange = new SQLiteParameter { DbType = DbType.Int64, ParameterName = "@last_change" };
        _command.Parameters.Add(_paramId);
        _command.Parameters.Add(_paramLastChange);
    }

    public async Task UpdateAsync(Guid objId, long lastChange)
    {
        _paramId.Value = objId;
        _paramLastChange.Value = lastChange;
        await _command.ExecuteNonQueryAsync();
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
