/*
 * Deletes one rule row by its Guid id on the connection passed to the constructor.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server;

internal class RuleDeleter : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramId;

    public RuleDeleter(SQLiteConnection connection)
    {
        // An id with no row deletes nothing and reports nothing, since the affected-row count is
        // dropped.
        _command = new SQLiteCommand(connection) { CommandText = "DELETE FROM [rules] WHERE id = ?" };
        _paramId = new SQLiteParameter { DbType = DbType.Guid };
        _command.Parameters.Add(_paramId);
    }

    public async Task DeleteAsync(Guid id)
    {
        _paramId.Value = id;

        await _command.ExecuteNonQueryAsync();
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
