/*
 * Reshapes object-related chats in the messages database so that each object keeps a single chat
 * whose id equals the object's id. Objects are read from the main database. For each one,
 * TaskRelatedChatsSelector fetches the chats linked to it, and the first chat is re-saved under
 * the object id. Then every chat's relation, members and messages are pointed at that id. The main
 * database is only read here.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using DChat = Welletec.Pilot.DataClasses.DChat;
using Welletec.Pilot.Server.Messages;
using Welletec.Pilot.Server.Core.UpdateScripts.Utils;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20200820 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200820;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            using (var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var relatedChatsSelector = new TaskRelatedChatsSelector(messagesConnection))
            using (var chatUpdater = new ChatUpdater(messagesConnection))
            using (var chatRelationUpdater = new ChatRelationUpdater(messagesConnection))
            using (var membersSelector = new Welletec.Pilot.Core.UpdateScripts.S20200820.ChatMembersSelector(messagesConnection))
            using (var membersUpdater = new Welletec.Pilot.Core.UpdateScripts.S20200820.ChatMemberUpdater(messagesConnection))
            using (var messagesUpdater = new Welletec.Pilot.Core.UpdateScripts.S20200820.MessagesUpdater(messagesConnection, false))
            {
                var chatMembersUpdater = new Welletec.Pilot.Core.UpdateScripts.S20200820.MembersUpdater(membersSelector, membersUpdater);
                foreach (var dObject in objectAllSelectorLimit.Enumerate(CancellationToken.None))
                {
                    var chats = relatedChatsSelector.Select(dObject.Id);
                    // Objects without linked chats are skipped, which also ensures the do-while
                    // below runs only on a non-empty list.
                    if (chats.Count == 0)
                        continue;
                    var firsChat = chats[0];
                    int index = 0;
                    do
                    {
                        // Read at the top of each pass, before the first pass overwrites
                        // firsChat.Id, so at index 0 it is still the original id under which that
                        // chat's members and messages are stored.
                        var oldChatId = chats[index].Id;
                        if (index == 0)
                        {
                            firsChat.Id = dObject.Id;
                            firsChat.Type = ChatKind.ObjectRelated; // old ChatKind.ChatObject
                            // change chat type && id for first history chat
                            await chatUpdater.ExecuteAsync(firsChat);
                        }
                        // create new relation between our new chat && task
                        DChatRelation relation = new DChatRelation {Type = ChatRelationType.Relation, ObjectId = dObject.Id}; // old ChatRelationType.Object
                        // Each pass links the object to firsChat.Id, which after the first pass
                        // equals the object's id.
                        await chatRelationUpdater.ExecuteAsync(relation, firsChat.Id);
                        
                        // restore chat members for new chat
                        await chatMembersUpdater.UpdateAsync(oldChatId, firsChat.Id);

                        // rename chat_id for all messages for our new first history chat
                        messagesUpdater.Update(firsChat.Id, oldChatId);
                        index++;
                    } while (index < chats.Count);

                }
            }
        }

        private class TaskRelatedChatsSelector : IDisposable
        {
            private readonly System.Data.SQLite.SQLiteCommand _command;
            private readonly System.Data.SQLite.SQLiteParameter _paramObjId;

            public TaskRelatedChatsSelector(System.Data.SQLite.SQLiteConnection connection)
            {
                // Enum values are written into the SQL as integers; only the object id is bound as
                // a parameter.
                _command = new System.Data.SQLite.SQLiteCommand(connection)
                {
                    CommandText = $"select [relations].[chat_id] as chatId, [chats].name as chatName, " +
                                  $"[chats].description as chatDescription, [chats].[creator_id] as chatCreator, [chats].[type] as chatType, [chats].[creation_date_utc] as creationDateUtc " +
                                  $"from [chats] inner join [relations] on [relations].chat_id = [chats].id and [relations].type = {(int)ChatRelationType.Relation /* old Object */} " +
                                  $"where [relations].object_id = @objId and [chats].type = {(int)ChatKind.ObjectRelated /* old ChatTask */}"
                };
                _paramObjId = new System.Data.SQLite.SQLiteParameter(System.Data.DbType.Guid) { ParameterName = "@objId" };
                _command.Parameters.Add(_paramObjId);
            }

            public void Dispose()
            {
                _command.Dispose();
            }

            public List<DChat> Select(Guid objectId)
            {
                // Setting the shared parameter's value rebinds the prepared command to this
                // object.
                _paramObjId.Value = objectId;
                using (var reader = _command.ExecuteReader())
                {
                    var result = new List<DChat>();
                    while (reader.Read())
                    {
                        // GetChat builds the chat from the row, and then Id is set from column 0,
                        // which is relations.chat_id.
                        var chat = ChatSelector.GetChat(reader);
                        chat.Id = reader.GetGuid(0);
                        result.Add(chat);
                    }

                    return result;
                }

            }
        }
    }
}
