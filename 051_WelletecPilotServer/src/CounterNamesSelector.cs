/*
 * Returns the names of all stored counters, running the query through the connection pool and
 * collecting each name as a string. The list is empty when the counters table has no rows, and the
 * order is whatever SQLite returns, since the query sets none.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server;

internal class CounterNamesSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly SQLiteCommand _command;
    public CounterNamesSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        _command = new SQLiteCommand { CommandText = "SELECT name FROM [counters]" };
    }

    public async Task<IReadOnlyList<string>>  SelectAsync()
    {
        return await _connectionPool.ExecuteCommandAsync(_command, async () =>
        {
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<string>();
                while (await reader.ReadAsync())
                {
                    // Each row adds exactly one entry, so a name appears as many times as rows
                    // hold it.
                    result.Add(reader.GetString(0));
                }

                return result;
            }
        });
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
