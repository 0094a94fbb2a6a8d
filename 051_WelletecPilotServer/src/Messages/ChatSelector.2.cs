using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using SQLiteParameter = System.Data.SQLite.SQLiteParameter;

namespace Welletec.Pilot.Server.Messages;

/// <summary>
/// Select single Chat by id
/// </summary>
public class ChatSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly System.Data.SQLite.SQLiteCommand _command;
    private readonly SQLiteParameter _paramId;

    public ChatSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        // The single parameter is positional ("?"), so it must stay the only one added to the
        // command. The command is built without a connection; the pool's ExecuteCommandAsync runs
        // it.
        _command = new System.Data.SQLite.SQLiteCommand
        {
            CommandText = "SELECT " +
                          " [chats].name as chatName, [chats].description as chatDescription, [chats].[creator_id] as chatCreator, [chats].[type] as chatType," +
                          " [chats].[creation_date_utc] as creationDateUtc" +
                          " FROM [chats]" +
                          " WHERE id = ?"
        };

        _paramId = new SQLiteParameter { DbType = DbType.Guid };
        _command.Parameters.Add(_paramId);
    }
        
    /// <summary>
    /// Returns null when no chat has this id. The parameter object is reused across calls, so its
    /// value is set just before the pooled execution.
    /// </summary>
    public async Task<DChat> ExecuteAsync(Guid id)
    {
        _paramId.Value = id;
        var chat = await _connectionPool.ExecuteCommandAsync(_command,
            async () =>
            {
                await using var reader = await _command.ExecuteReaderAsync();
                if (!await reader.ReadAsync())
                    return null;
                var chat = GetChat(reader);
                chat.Id = id;
                return chat;
            });
        return chat;
    }

    /// <summary>
    /// Reads columns by alias, so any query passed in must expose chatName, chatDescription,
    /// chatCreator, chatType and creationDateUtc. Id is never set here; each caller assigns it.
    /// </summary>
    public static DChat GetChat(DbDataReader reader)
    {
        var chat = new DChat
        {
            CreatorId = Convert.ToInt32(reader["chatCreator"]),
            Name = reader["chatName"].ToString(),
            Description = reader["chatDescription"].ToString(),
            Type = (ChatKind)Convert.ToInt32((reader["chatType"])),
            CreationDateUtc = (DateTime)reader["creationDateUtc"]
        };
        return chat;
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
