/*
 * Loads the settings collection stored under one key through the connection pool. The key is bound
 * inside the pooled delegate just before the reader opens. The first matching row is read, and
 * ProtoSerializer decodes its data blob into a DSettingsCollection.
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

public class SettingsSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramKey;
    public SettingsSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        _command = new SQLiteCommand { CommandText = "SELECT data FROM [settings] WHERE key = ?" };
        _paramKey = new SQLiteParameter { DbType = DbType.String };
        _command.Parameters.Add(_paramKey);
    }

    public async Task<DSettingsCollection> SelectAsync(string key) 
    {
        return await _connectionPool.ExecuteCommandAsync(_command, async () =>
        {
            _paramKey.Value = key;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                // A key with no row returns null, so a missing key can be told apart from an empty
                // collection.
                if (!await reader.ReadAsync())
                    return null;

                // A stored NULL or non-blob value raises SqlNullValueException.
                if (reader.GetValue(0) is not byte[] bytes)
                    throw new SqlNullValueException();

                using var stream = new MemoryStream(bytes);
                return ProtoSerializer.Deserialize<DSettingsCollection>(stream);
            }
        });
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
