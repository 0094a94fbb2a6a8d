using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using SQLiteConnection = System.Data.SQLite.SQLiteConnection;
using SQLiteParameter = System.Data.SQLite.SQLiteParameter;

namespace Welletec.Pilot.Server.Messages;

/// <summary>
/// Pages through all text messages, edits excluded, for search indexing.
/// </summary>
public class AllTextMessagesWithoutRelatedSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly System.Data.SQLite.SQLiteCommand _command;
    private readonly SQLiteParameter _paramLimit;
    private readonly SQLiteParameter _paramOffset;
    
    public AllTextMessagesWithoutRelatedSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        // ORDER BY date_time_server_utc gives pages a defined order. For example, limit 500 and
        // offset 1000 return rows 1001 to 1500.
        _command = new System.Data.SQLite.SQLiteCommand
        {
            CommandText = $"SELECT id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type" +
                          $" FROM [messages]" +
                          $" WHERE ( {MessageTypeHelper.GetTextTypesWithoutEdit("type")})" +
                          $" ORDER BY date_time_server_utc" +
                          $" LIMIT ? OFFSET ?"
        };

        _paramLimit = new SQLiteParameter { DbType = System.Data.DbType.Int64 };
        _paramOffset = new SQLiteParameter { DbType = System.Data.DbType.Int64 };
        _command.Parameters.Add(_paramLimit);
        _command.Parameters.Add(_paramOffset);
    }
        
    /// <summary>
    /// Cancellation is checked per row only after the query has started, so a cancelled call can
    /// still have run the query.
    /// </summary>
    public async Task<List<DMessage>> ExecuteAsync(long limit, long offset, CancellationToken ct)
    {
        _paramLimit.Value = limit;
        _paramOffset.Value = offset;
        var messages = await _connectionPool.ExecuteCommandAsync(_command,
            async () =>
            {
                await using var reader = await _command.ExecuteReaderAsync();
                var result = new List<DMessage>();
                while (await reader.ReadAsync())
                {
                    // Rows already collected are dropped when cancellation throws.
                    ct.ThrowIfCancellationRequested();
                    var message = GetMessage(reader);
                    result.Add(message);
                }
                return result;
            });
        return messages;
    }

    /// <summary>
    /// Unlike MessageSelector.GetMessage, this also reads id from the row.
    /// </summary>
    public static DMessage GetMessage(System.Data.Common.DbDataReader reader)
    {
        var message = new DMessage();
        message.Id = (Guid)reader["id"];
        message.Data = reader["data"] as byte[];
        message.CreatorId = (int)reader["creator_id"];
        message.ServerDate = (DateTime)reader["date_time_server_utc"];
        message.LocalDate = (DateTime)reader["date_time_local_utc"];
        message.ChatId = (Guid)reader["chat_id"];
        message.Type = (MessageType)System.Convert.ToInt32((reader["type"]));
        var id = reader["related_message_id"];
        if (id != null)
        {
            message.RelatedMessageId = id as Guid?;
        }
        return message;
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
