/*
 * Loads a single counter by name through the connection pool. The name is bound inside the pooled
 * delegate, right before the reader opens. Only the first matching row is read, and
 * ProtoSerializer decodes its data blob into a DCounter.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server;

internal class CounterSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramName;
    public CounterSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        _command = new SQLiteCommand { CommandText = "SELECT data FROM [counters] WHERE name = ?" };
        _paramName = new SQLiteParameter { DbType = DbType.String };
        _command.Parameters.Add(_paramName);
    }

    public async Task<DCounter> SelectAsync(string name) 
    {
        return await _connectionPool.ExecuteCommandAsync(_command, async () =>
        {
            _paramName.Value = name;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                // A name with no matching row yields null rather than an error, so callers must
                // check for it.
                if (!await reader.ReadAsync())
                    return null;

                // A row whose data is NULL or not a blob, for example stored text, is reported as
                // SqlNullValueException instead of a cast error.
                if (reader.GetValue(0) is not byte[] bytes)
                    throw new SqlNullValueException();

                using var stream = new MemoryStream(bytes);
                return ProtoSerializer.Deserialize<DCounter>(stream);
            }
        });
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
