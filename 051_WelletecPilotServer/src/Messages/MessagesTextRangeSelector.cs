using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using SQLiteConnection = System.Data.SQLite.SQLiteConnection;
using SQLiteParameter = System.Data.SQLite.SQLiteParameter;

namespace Welletec.Pilot.Server.Messages;

/// <summary>
/// Loads messages of searchable types within a server-time window, capped at a row limit.
/// </summary>
public class MessagesTextRangeSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly System.Data.SQLite.SQLiteCommand _command;
    private readonly SQLiteParameter _paramFromDate;
    private readonly SQLiteParameter _paramToDate;
    private readonly SQLiteParameter _paramLimit;

    public MessagesTextRangeSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        // The window is half-open, (dateFrom, dateTo]. Passing one call's dateTo as the next
        // call's dateFrom returns no row twice. For example, (10:00, 11:00] followed by (11:00,
        // 12:00] covers each message once.
        _command = new System.Data.SQLite.SQLiteCommand
        {
            CommandText = $"SELECT id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type" +
                          $" FROM [messages]" +
                          $" WHERE date_time_server_utc > @dateFrom AND date_time_server_utc <= @dateTo and ({MessageTypeHelper.GetTypesToLoadInSearchSqlRequest("type")})" +
                          $" ORDER BY date_time_server_utc LIMIT @limit"
        };
        _paramFromDate = new SQLiteParameter { DbType = System.Data.DbType.DateTime, ParameterName = "@dateFrom" };
        _paramToDate = new SQLiteParameter { DbType = System.Data.DbType.DateTime, ParameterName = "@dateTo" };
        _paramLimit = new SQLiteParameter { DbType = System.Data.DbType.Int64, ParameterName = "@limit" };
        _command.Parameters.Add(_paramFromDate);
        _command.Parameters.Add(_paramToDate);
        _command.Parameters.Add(_paramLimit);
    }
        
    /// <summary>
    /// limit is an int but is bound to an Int64 parameter.
    /// </summary>
    public async Task<List<DMessage>> ExecuteAsync(DateTime dateFromUtc, DateTime dateToUtc, int limit)
    {
        _paramFromDate.Value = dateFromUtc;
        _paramToDate.Value = dateToUtc;
        _paramLimit.Value = limit;
        var messages = await _connectionPool.ExecuteCommandAsync(_command,
            async () =>
            {
                var result = new List<DMessage>();
                await using var reader = await _command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var message = GetMessage(reader);
                    result.Add(message);
                }
                return result;
            });
        return messages;
    }
    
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
