/*
 * Loads every counter stored in the counters table. The command has no connection of its own and
 * runs through the connection pool. ProtoSerializer decodes each row's data blob into a DCounter.
 * Rows come back in whatever order SQLite returns them, since the query has no ORDER BY.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server;

public class CounterAllSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly SQLiteCommand _command;

    public CounterAllSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        _command = new SQLiteCommand { CommandText = "SELECT data FROM [counters]" };
    }

    public async Task<IReadOnlyList<DCounter>> SelectAsync()
    {
        return await _connectionPool.ExecuteCommandAsync(_command, async () =>
        {
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<DCounter>();
                while (await reader.ReadAsync())
                {
                    // A NULL data column fails the byte[] cast and aborts the whole load.
                    result.Add(Deserialize((byte[])reader.GetValue(0)));
                }

                return result;
            }
        });
    }

    public void Dispose()
    {
        _command.Dispose();
    }

    private DCounter Deserialize(byte[] bytes)
    {
        using (var stream = new MemoryStream(bytes))
            return ProtoSerializer.Deserialize<DCounter>(stream);
    }
}
