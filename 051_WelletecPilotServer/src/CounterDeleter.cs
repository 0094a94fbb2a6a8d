/*
 * Deletes a counter row by name on the connection passed to the constructor.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server;

internal class CounterDeleter : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramName;

    public CounterDeleter(SQLiteConnection connection)
    {
        // A name with no row affects nothing and raises no error. The affected-row count is
        // discarded, so callers cannot tell the two cases apart.
        _command = new SQLiteCommand(connection) { CommandText = "DELETE FROM [counters] WHERE name = ?" };
        _paramName = new SQLiteParameter { DbType = DbType.String };
        _command.Parameters.Add(_paramName);
    }

    public async Task DeleteAsync(string counterName)
    {
        _paramName.Value = counterName;

        await _command.ExecuteNonQueryAsync();
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
