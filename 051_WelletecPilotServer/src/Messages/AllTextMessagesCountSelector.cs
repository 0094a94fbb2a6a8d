using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.Server.Api.Contracts;
using SQLiteConnection = System.Data.SQLite.SQLiteConnection;

namespace Welletec.Pilot.Server.Messages;

public class AllTextMessagesCountSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly System.Data.SQLite.SQLiteCommand _command;
    
    public AllTextMessagesCountSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        _command = new System.Data.SQLite.SQLiteCommand
        {
            CommandText = $"SELECT COUNT(*) FROM [messages]" +
                          $"WHERE ( {MessageTypeHelper.GetTextTypesWithoutEdit("type")}) "
        };
    }
        
    /// <summary>
    /// COUNT(*) always returns exactly one row, even on an empty table, so the single ReadAsync
    /// needs no check.
    /// </summary>
    public async Task<long> SelectAsync()
    {
        var count = await _connectionPool.ExecuteCommandAsync(_command,
            async () =>
            {
                await using var reader = await _command.ExecuteReaderAsync();
                await reader.ReadAsync();
                return reader.GetInt64(0);
            });
        return count;
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
