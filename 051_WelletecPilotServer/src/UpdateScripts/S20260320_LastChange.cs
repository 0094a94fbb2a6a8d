/*
 * Adds a last_change column to objects and rebuilds changesets with an autoincrementing id, then
 * has the Core script fill last_change. The schema changes run first as one multi-statement
 * command. Afterwards a lazy iterator pages through objects 10000 at a time by last seen Id, and
 * each value goes back through LastChangeUpdater.
 */
using System.Data.Common;
using System.Data.SQLite;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.UpdateScripts;
using DObjectLastChange = Welletec.Pilot.Server.Core.UpdateScripts.S20260320_LastChange.DObjectLastChange;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20260320_LastChange : DatabaseUpdateScript
{
    /// <summary>
    /// New rows get last_change 0 until the Core script fills them. SELECT * copies by column
    /// position, so the old changesets columns must be in the order id, data, identity. The
    /// identity index is created after the rename so it belongs to the final table.
    /// </summary>
    const string COMMAND = "ALTER TABLE objects ADD COLUMN last_change INTEGER NOT NULL DEFAULT (0);" +
                           "CREATE INDEX idx_objects_id_last_change ON objects(id, last_change);" +

                           // переделываем первичный ключ в changesets
                           "CREATE TABLE changesets_new (" +
                           "   id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                           "   data BLOB, " +
                           "   identity GUID);" +

                           "INSERT INTO changesets_new SELECT * FROM changesets;" +
                           "DROP TABLE changesets;" +
                           "ALTER TABLE changesets_new RENAME TO changesets;" +
                           "CREATE INDEX changesets_identity_index ON changesets(identity);";

    public override int PragmaToVersion => 20260320;
    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using (var command = new SQLiteCommand(COMMAND, connection))
        {
            // The timeout is in seconds, and the table copy grows with the changeset count.
            command.CommandTimeout = 300;
            await command.ExecuteNonQueryAsync();
        }

        using (var lastChangeUpdater = new LastChangeUpdater(connection))
        using (var storage = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
        {
            // The iterator is lazy, so pages are fetched only as the Core script enumerates them.
            await Core.UpdateScripts.S20260320_LastChange.UpdateAsync(() => SelectByLastId(storage, CancellationToken.None),
                (id, lastChange) => lastChangeUpdater.UpdateAsync(id, lastChange));
        }
    }
    
    /// <summary>
    /// Keyset paging: lastId starts at null, each page starts after the previous page's last Id,
    /// and the loop stops at the first empty page.
    /// </summary>
    public static IEnumerable<DObjectLastChange> SelectByLastId(ObjectsAllSelectorLimitOld selector, CancellationToken ct)
    {
        Guid? lastId = null;
        while (true)
        {
            // Blocks on the task because an iterator method cannot await.
            var ids = selector.SelectByLastIdAsync(10000, lastId, ct).GetAwaiter().GetResult();
            if (ids.Count == 0)
                break;

            foreach (var id in ids)
                yield return id;

            // With a full page of 10000, the next call passes the Id of row 9999 as lastId.
            lastId = ids[^1].Id;
        }
    }
}

/// <summary>
/// Reuses one parameterized UPDATE for every object; the values are overwritten on each call, so
/// calls must not overlap.
/// </summary>
internal class LastChangeUpdater : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramId;
    private readonly SQLiteParameter _paramLastChange;

    public LastChangeUpdater(SQLiteConnection connection)
    {
        _command = new SQLiteCommand(connection)
        {
            CommandText = "UPDATE objects set last_change = @last_change WHERE id = @id;"
        };
        _paramId = new SQLiteParameter { DbType = System.Data.DbType.Guid, ParameterName = "@id" };
        _paramLastChange = new SQLiteParameter { DbType = System.Data.DbType.Int64, ParameterName = "@last_change" };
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
