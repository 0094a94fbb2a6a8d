/*
 * Loads the chats linked to objects by one relation type for one person, together with each chat's
 * latest shown message and that person's unread and mention counts. The constructor builds a
 * single SQLiteCommand with two parameters and keeps them as fields. SelectAsync sets the
 * parameter values and runs that same command through the connection pool, turning each result row
 * into a DChatInfo. Dispose releases the command.
 */
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages;

internal class AllRelatedChatsSelector : IDisposable
{
    #region Sql

    private readonly IConnectionPool _connectionPool;

    private readonly SQLiteCommand _command;
    /// <summary>
    /// A chat appears only if the person is an undeleted member (the left join finds a chat_members
    /// row) or the chat is of kind ObjectRelated. The inner join picks the newest message by server
    /// time among the types MessageTypeHelper allows, so a chat without such a message yields no
    /// row. The two subqueries count the person's unread message_person rows, and those of them
    /// that are also mentions.
    /// </summary>
    private static readonly string Sql = @"select [relations].[chat_id] as chatId, " +
                               "[chats].name as chatName, " +
                               "[chats].description as chatDescription, " +
                               "[chats].[creator_id] as chatCreator, " +
                               "[chats].[type] as chatType, " +
                               "[chats].[creation_date_utc] as creationDateUtc, " +
                               "[messages].*, " +
                               "(select count(1) from message_person where [chat_id] =  [chats].[id] and [person_id] = @personId and [mark_as_unread] = 1 ) as count, " +
                               "(select count(1) from message_person where [chat_id] =  [chats].[id] and [person_id] = @personId and [mark_as_unread] = 1 and [is_mention] = 1 ) as mentions_count "+
                               "from [relations] " +
                               "inner join [chats] on [chats].id = chatId " +
                               "left join [chat_members] on [chat_members].[chat_id] = chatId and chat_members.person_id = @personId and [chat_members].is_deleted = 0 " +
                               "inner join [messages] on [messages].id = " +
                               "( select m.id from [messages] m where m.chat_id = [chats].[id] and  "+ MessageTypeHelper.GetTypesForLastMessageInChat("m.type") +
                               "  order by m.date_time_server_utc desc limit 1 ) " +
                               "where [relations].[type] = @relationType and " +
                               $"( [chat_members].[chat_id] is not null " +
                               $" or chatType = {(int)ChatKind.ObjectRelated})";
    private readonly SQLiteParameter _paramPersonId;
    private readonly SQLiteParameter _paramRelationType;
    #endregion

    public AllRelatedChatsSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        _command = new SQLiteCommand
        {
            CommandText = Sql,
            
        };
        // Person id is bound as Int32 and relation type as Int16; SelectAsync casts the enum to
        // int before assigning it.
        _paramPersonId = new SQLiteParameter(DbType.Int32) { ParameterName = "@personId"};
        _paramRelationType = new SQLiteParameter(DbType.Int16) { ParameterName = "@relationType" };

        _command.Parameters.Add(_paramPersonId);
        _command.Parameters.Add(_paramRelationType);
    }

    public void Dispose()
    {
        _command.Dispose();
    }

    public async Task<List<DChatInfo>> SelectAsync(int personId, ChatRelationType type)
    {
        _paramPersonId.Value = personId;
        _paramRelationType.Value = (int)type;

        // The pool receives the command and a reader delegate that fills and returns the list;
        // zero rows give an empty list.
        return await _connectionPool.ExecuteCommandAsync(_command, async () =>
        {
            using var reader = await _command.ExecuteReaderAsync();
            var list = new List<DChatInfo>();
            while (await reader.ReadAsync())
            {
                var chat = ChatSelector.GetChat(reader);
                // Column 0 is the chatId alias taken from relations.chat_id.
                chat.Id = reader.GetGuid(0);
                var message = MessageSelector.GetMessage(reader);
                // "id" here comes from messages.*, because the select list never exposes chats.id
                // itself.
                message.Id = (Guid)reader["id"];
                var unreadInfo = new DChatInfo
                {
                    Chat = chat,
                    UnreadMessagesNumber = Convert.ToInt32(reader["count"]),
                    UnreadMentionsNumber = Convert.ToInt32(reader["mentions_count"]),
                    LastMessage = message
                };

                list.Add(unreadInfo);
            }
            return list;
        });
    }
}
