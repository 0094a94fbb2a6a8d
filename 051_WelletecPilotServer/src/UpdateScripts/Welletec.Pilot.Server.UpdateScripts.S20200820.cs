/*
 * Merges, for each object, the chats linked to it in the messages database into one chat whose id
 * is the object's id. For every object read from the main database it selects the chats of type 1
 * joined by a relation of type 0. It saves the first one with the object's id and the Group kind.
 * Then, for each chat found, including the first, it adds a Target relation to the object on that
 * chat, moves the members from the old chat id to the new one, and moves the messages. Only the
 * object enumeration uses the main connection; all other helpers work on messagesConnection.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;
using CoreS20200820 = Welletec.Pilot.Core.UpdateScripts.S20200820;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20200820 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200820;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            using (var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var relatedChatsSelector = new TaskRelatedChatsSelector(messagesConnection))
            using (var chatUpdater = new Server.Messages.ChatUpdater(messagesConnection))
            using (var chatRelationUpdater = new Server.Messages.ChatRelationUpdater(messagesConnection))
            using (var membersSelector = new CoreS20200820.ChatMembersSelector(messagesConnection))
            using (var membersUpdater = new CoreS20200820.ChatMemberUpdater(messagesConnection))
            using (var messagesUpdater = new CoreS20200820.MessagesUpdater(messagesConnection, false))
            {
                // Combines the member selector and the member updater, so that members can be
                // moved from one chat id to another.
                var chatMembersUpdater = new CoreS20200820.MembersUpdater(membersSelector, membersUpdater);

                foreach (var dObject in objectAllSelectorLimit.Enumerate())
                {
                    var chats = relatedChatsSelector.Select(dObject.Id);
                    if (chats.Count != 0)
                    {
                        // firstChat is the same instance as chats[0], so changing its Id below
                        // also changes chats[0].Id.
                        var firstChat = chats[0];

                        var index = 0;
                        // The do-while runs at least once, which is safe here because the list is
                        // known to be non-empty.
                        do
                        {
                            // The id is read before the index-0 branch sets firstChat.Id, so on
                            // the first pass it is still the chat's own id and not the object id.
                            var oldChatId = chats[index].Id;

                            if (index == 0)
                            {
                                firstChat.Id = dObject.Id;
                                firstChat.Type = ChatKind.Group;
                                await chatUpdater.ExecuteAsync(firstChat);
                            }

                            var relation = new DChatRelation
                            {
                                Type = ChatRelationType.Target,
                                ObjectId = dObject.Id
                            };
                            // The relation is written on every pass, once for each chat found,
                            // always with the same object and target chat id.
                            await chatRelationUpdater.ExecuteAsync(relation, firstChat.Id);
                            // The member update takes the source id first and the target id
                            // second.
                            await chatMembersUpdater.UpdateAsync(oldChatId, firstChat.Id);
                            // The message update takes the arguments the other way round: target
                            // chat id first, then source id.
                            messagesUpdater.Update(firstChat.Id, oldChatId);

                            index++;
                        }
                        while (index < chats.Count);
                    }
                }
            }
        }

        class TaskRelatedChatsSelector : IDisposable
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramObjId;

            public TaskRelatedChatsSelector(SQLiteConnection connection)
            {
                // Column 0 is the chat_id taken from relations; the other columns are aliased with
                // the names the row reader uses. Only chats of type 1 joined by a relation of type
                // 0 are returned.
                var sqlQuery =
                    "select [relations].[chat_id] as chatId, " +
                    "[chats].name as chatName, " +
                    "[chats].description as chatDescription, " +
                    "[chats].[creator_id] as chatCreator, " +
                    "[chats].[type] as chatType, " +
                    "[chats].[creation_date_utc] as creationDateUtc " +
                    "from [chats] inner join [relations] on [relations].chat_id = [chats].id and [relations].type = 0 " +
                    "where [relations].object_id = @objId and [chats].type = 1";

                _command = new SQLiteCommand(connection) { CommandText = sqlQuery };

                _paramObjId = new SQLiteParameter(System.Data.DbType.Guid) { ParameterName = "@objId" };
                _command.Parameters.Add(_paramObjId);
            }

            public void Dispose() => _command.Dispose();

            /// <summary>
            /// Returns a new list for each call; it is empty when the object has no matching chats,
            /// and that is the case the caller skips.
            /// </summary>
            public List<DChat> Select(Guid objectId)
            {
                _paramObjId.Value = objectId;
                using (var reader = _command.ExecuteReader())
                {
                    var chats = new List<DChat>();
                    while (reader.Read())
                    {
                        var chat = Server.Messages.ChatSelector.GetChat(reader);
                        // After GetChat builds the chat from the row, its Id is set from column 0,
                        // the chatId alias.
                        chat.Id = reader.GetGuid(0);
                        chats.Add(chat);
                    }
                    return chats;
                }
            }
        }
    }
}
