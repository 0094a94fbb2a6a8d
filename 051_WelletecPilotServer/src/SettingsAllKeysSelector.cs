/*
 * Returns every key in the settings table, running the query through the connection pool and
 * reading each key as a string into a list.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server;

public class SettingsAllKeysSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly SQLiteCommand _command;
    public SettingsAllKeysSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        // Unlike CommonSettingsKeysSelector there is no LIKE filter, so keys with any first letter
        // are included. An empty table gives an empty list.
        _command = new SQLiteCommand { CommandText = "SELECT key FROM [settings]" };
    }

    public async Task<IReadOnlyList<string>> SelectAsync()
    {
        return await _connectionPool.ExecuteCommandAsync(_command, async () =>
        {
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<string>();
                while (await reader.ReadAsync())
                {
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
