/*
 * Loads every rule in the rules table through the connection pool. ProtoSerializer decodes each
 * description blob into a DRule, and the results are gathered into a list that is empty when there
 * are no rules. The order is whatever SQLite returns, since no ORDER BY is given.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server;

public class RulesAllSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly SQLiteCommand _command;

    public RulesAllSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        _command = new SQLiteCommand { CommandText = "SELECT description FROM [rules]" };
    }

    public async Task<IReadOnlyList<DRule>>  SelectAsync()
    {
        return await _connectionPool.ExecuteCommandAsync(_command, async () =>
        {
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<DRule>();
                while (await reader.ReadAsync())
                {
                    // A NULL description fails the byte[] cast and makes the whole call throw.
                    result.Add(Deserialize((byte[])reader.GetValue(0)));
                }

                return result;
            }
        });
    }

    private DRule Deserialize(byte[] bytes)
    {
        using (var stream = new MemoryStream(bytes))
            return ProtoSerializer.Deserialize<DRule>(stream);
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
