/*
 * Lists the settings keys that begin with the letter O. The query runs through the connection
 * pool, and each key is read as a string into a list, which is empty when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server;

internal class CommonSettingsKeysSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly SQLiteCommand _command;
    public CommonSettingsKeysSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        // SQLite's LIKE ignores ASCII case by default, so keys such as "Options" and "order" both
        // match while "Rules" does not.
        _command = new SQLiteCommand { CommandText = "SELECT key FROM [settings] WHERE key LIKE 'O%'" };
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
