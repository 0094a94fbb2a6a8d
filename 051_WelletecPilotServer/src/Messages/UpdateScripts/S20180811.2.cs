/*
 * Upgrades the databases to version 20180811 by moving task discussions out of chat child objects
 * and into the chat tables of the messages database. For each Task object that is not a version,
 * the script loads the chat child and its message objects. It then writes a chat with a task
 * relation, members and one message per message object, and after that removes the chat child and
 * deletes the old objects. Version tasks only lose their chat child. Reads, updates and deletes go
 * through the main connection, and all chat writes go through prepared commands on the messages
 * connection.
 */
namespace Welletec.Pilot.Server.Messages.UpdateScripts
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.Core;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Server.UpdateScripts;

    internal class S20180811 : DatabaseUpdateScript
    {
        public const string TASK = "Task";
        public const string TASK_CHAT = "Chat_type";
        public const string TASK_CHAT_MESSAGE = "Chat_message_type";

        public override int PragmaToVersion => 20180811;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var chatCreator = new ChatUpdater(messagesConnection))
            using (var chatRelationCreator = new ChatRelationUpdater(messagesConnection))
            using (var messageCreator = new MessageUpdater(messagesConnection))
            using (var memberUpdater = new ChatMemberUpdater(messagesConnection))
            using (var metadataSelector = new MetadataSelector(connectionPool))
            using (var objectDeletor = new ObjectDeletor(connection))
            using (var objectSelector = new ObjectSelectorOld(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var personSelector = new PersonSelector(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            {
                using (var objectSelectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
                {
                    var people = await personSelector.SelectAsync();

                    var metadata = await metadataSelector.SelectAsync();
                    // First throws when the Task type is missing, which aborts the script. Missing
                    // chat types, below, end the script quietly with nothing changed.
                    var taskType = metadata.Types.First(x => x.Name == TASK);
                    var chatType = metadata.Types.FirstOrDefault(x => x.Name == TASK_CHAT);
                    if (chatType == null)
                        return;

                    var chatMessageType = metadata.Types.FirstOrDefault(x => x.Name == TASK_CHAT_MESSAGE);
                    if (chatMessageType == null)
                        return;

                    // Tasks are gathered into a list before any object is updated or deleted.
                    var tasks = objectSelectorLimit.EnumerateToUpdate(guidsSelector).Where(x => x.TypeId == taskType.Id).ToList();
                    foreach (var taskObj in tasks)
                    {
                        // Version tasks get no chat and are only stripped of chat children; their
                        // chat objects are not deleted.
                        if (TaskIsVersion(taskObj))
                        {
                            taskObj.Children.RemoveAll(x => x.TypeId == chatType.Id);
                            await objectUpdater.UpdateAsync(taskObj);
                            continue;
                        }

                        var chatChild = taskObj.Children.FirstOrDefault(x => x.TypeId == chatType.Id);
                        // A task without a chat child yields the default DChild and is left
                        // untouched.
                        if (chatChild.Equals(default(DChild)))
                            continue;

                        var chatObj = await objectSelector.SelectAsync(chatChild.ObjectId);
                        if (chatObj == null)
                            continue;
                        
                        // Each message object is loaded synchronously in child order, and messages
                        // that can't be found are dropped. That order decides the chat's creation
                        // data and its last message.
                        var messages = chatObj.Children.Where(x => x.TypeId == chatMessageType.Id).Select(x => objectSelector.SelectAsync(x.ObjectId).GetAwaiter().GetResult()).Where(x => x != null).ToList();
                        // With no messages, no chat is written, but the chat child is still
                        // removed and the chat object deleted.
                        if (messages.Any())
                            CreateChat(messages, taskObj, chatCreator, chatRelationCreator, messageCreator, memberUpdater, people);
                        
                        taskObj.Children.RemoveAll(x => x.TypeId == chatType.Id);
                        await objectUpdater.UpdateAsync(taskObj);
                        await objectDeletor.DeleteAsync(chatObj.Id);
                        foreach (var m in messages)
                        {
                            await objectDeletor.DeleteAsync(m.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a new SQLite connection to the given file, using the connection string from the
        /// database settings.
        /// </summary>
        private static SQLiteConnection Connect(string filePath, int maxVersion = int.MaxValue)
        {
            var conn = new SQLiteConnection();
            conn.ConnectionString = DatabaseSettings.GetConnectionStringBuilder(filePath).ConnectionString;
            conn.Open();

            return conn;
        }

        /// <summary>
        /// Uses the title attribute, or falls back to the description when the title is null or
        /// empty.
        /// </summary>
        public static string GetTaskTitle(DObject obj)
        {
            var title = obj.Attributes["Title 578C65E3-A95E-44A5-942A-D3FA04956B82"].StrValue;
            if (!string.IsNullOrEmpty(title))
                return title;
            
            return obj.Attributes["Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25"].StrValue;
        }

        /// <summary>
        /// Writes the chat before its relation, members and messages, then writes it again at the
        /// end with LastMessageId set. Each write is awaited synchronously.
        /// </summary>
        private static void CreateChat(List<DObject> messages, DObject taskObj, ChatUpdater chatCreator,
            ChatRelationUpdater chatRelationCreator, MessageUpdater messageCreator, ChatMemberUpdater memberUpdater, IReadOnlyList<DPerson> people)
        {
            var first = messages.First();

            // The chat's creation time and creator come from the first message in the list.
            var chat = new DChat
            {
                Id = Guid.NewGuid(),
                CreationDateUtc = first.Created,
                CreatorId = first.CreatorId,
                Type = ChatKind.TaskDiscussion,
                Name = GetTaskTitle(taskObj)
            };
            chatCreator.ExecuteAsync(chat).GetAwaiter().GetResult();

            var relation = new DChatRelation
            {
                Type = ChatRelationType.Task,
                ObjectId = taskObj.Id
            };
            chatRelationCreator.ExecuteAsync(relation, chat.Id).GetAwaiter().GetResult();

            AddMembers(taskObj, memberUpdater, people, chat);

            foreach (var messageObj in messages)
            {
                var newMessage = new DMessage
                {
                    Id = Guid.NewGuid(),
                    ChatId = chat.Id,
                    CreatorId = messageObj.CreatorId,
                    Type = MessageType.DataMessage,
                    LocalDate = messageObj.Created,
                    ServerDate = messageObj.Created
                };
                
                // Each object-attachment relation of the old message becomes a chat relation that
                // points at its target and at the new message.
                var attachments = GetMessageAttachments(messageObj).Select(attachment => new DChatRelation
                {
                    Type = ChatRelationType.ObjectAttachment,
                    ObjectId = attachment,
                    MessageId = newMessage.Id
                }).ToList();
                
                var textData = new DTextMessageData
                {
                    Text = GetMessageText(messageObj),
                    Attachments = attachments
                };
                newMessage.SetTextData(textData);
                messageCreator.ExecuteAsync(newMessage).GetAwaiter().GetResult();
                // After the loop, this holds the id of the last message in the list.
                chat.LastMessageId = newMessage.Id;
            }
            chatCreator.ExecuteAsync(chat).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The executor attribute's text is parsed as an invariant integer. Non-numeric text throws
        /// FormatException and stops the script.
        /// </summary>
        public static int GetExecutorPosition(INObject obj)
        {
            var executor = obj.Attributes["Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"].ToString();
            return int.Parse(executor, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing attribute, a null value or a missing array gives an empty list. The elements
        /// are parsed lazily, so bad text throws only when the caller enumerates.
        /// </summary>
        public static IEnumerable<int> GetAuditorPositions(INObject obj)
        {
            if (!obj.Attributes.TryGetValue("TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7", out var executor))
                return new List<int>();

            if (executor == null)
                return new List<int>();

            var arrayValue = executor.ArrayValue;
            if (arrayValue == null)
                return new List<int>();

            return arrayValue.Select(a => int.Parse(a, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The task creator becomes the admin member. The executor and auditors are added as
        /// ordinary members, and every row is dated at the task's creation time.
        /// </summary>
        private static void AddMembers(DObject taskObj, ChatMemberUpdater memberUpdater, IReadOnlyList<DPerson> people, DChat chat)
        {
            var chatMember = new DChatMember
            {
                ChatId = chat.Id,
                DateUpdatedUtc = taskObj.Created,
                IsAdmin = true,
                PersonId = taskObj.CreatorId
            };
            memberUpdater.UpdateAsync(chatMember).GetAwaiter().GetResult();

            AddPersonOnPosition(GetExecutorPosition(taskObj), memberUpdater, people, chat, taskObj.Created, taskObj.CreatorId);
            foreach (var auditorPosition in GetAuditorPositions(taskObj))
            {
                AddPersonOnPosition(auditorPosition, memberUpdater, people, chat, taskObj.Created, taskObj.CreatorId);
            }
        }

        private static void AddPersonOnPosition(int positionId, ChatMemberUpdater memberUpdater, IReadOnlyList<DPerson> people, 
            DChat chat, DateTime date, int creatorId)
        {
            // Only a person's first position is matched. When several people share that position,
            // the first one in the list wins, and when no one matches, nothing is added. The
            // creator is skipped, because the creator's admin row is already written.
            var person = people.FirstOrDefault(x => x.Positions.FirstOrDefault() == positionId);
            if (person != null && person.Id != creatorId)
            {
                var executorTaskMember = new DChatMember
                {
                    ChatId = chat.Id,
                    DateUpdatedUtc = date,
                    PersonId = person.Id
                };
                memberUpdater.UpdateAsync(executorTaskMember).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// A missing attribute means false. Otherwise the value goes through Convert.ToBoolean,
        /// which turns null into false.
        /// </summary>
        private static bool TaskIsVersion(DObject obj)
        {
            return obj.Attributes.TryGetValue("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", out var version) &&
                   Convert.ToBoolean(version.Value);
        }

        /// <summary>
        /// Returns null when the message has no text attribute.
        /// </summary>
        private static string GetMessageText(DObject messageObj)
        {
            if (!messageObj.Attributes.TryGetValue("Task_message_text 05DD1EC5-6BC6-4901-B008-B1B648EC6ACD", out var text))
                return null;

            return text.StrValue;
        }

        private static IEnumerable<Guid> GetMessageAttachments(DObject messageObj)
        {
            return messageObj.Relations.Where(x => x.Type == RelationType.ObjectAttachment).Select(x => x.TargetId);
        }

        /// <summary>
        /// Holds one prepared REPLACE command whose parameters are reused on every call. Calls must
        /// not overlap, because each one overwrites the shared parameter values.
        /// </summary>
        private class ChatMemberUpdater : IChatMembersUpdater, IDisposable
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramChatId;
            private readonly SQLiteParameter _paramPersonId;
            private readonly SQLiteParameter _paramIsAdmin;
            private readonly SQLiteParameter _paramIsDeleted;
            private readonly SQLiteParameter _paramIsNotifiable;
            private readonly SQLiteParameter _paramDateUpdated;

            public ChatMemberUpdater(SQLiteConnection connection)
            {
                // In SQLite, REPLACE deletes any row that conflicts on a unique constraint before
                // inserting. A repeated member therefore overwrites the old row instead of raising
                // an error.
                _command = new SQLiteCommand(connection)
                {
                    CommandText = "REPLACE INTO [chat_members] (chat_id, person_id, is_admin, is_deleted, is_notifiable, date_updated) " +
                                  "VALUES (@chatId, @personId, @isAdmin, @isDeleted, @isNotifiable, @dateUpdated)"
                };
                _paramChatId = new SQLiteParameter {DbType = DbType.Guid, ParameterName = "@chatId"};
                _paramPersonId = new SQLiteParameter {DbType = DbType.Int32, ParameterName = "@personId"};
                _paramIsAdmin = new SQLiteParameter {DbType = DbType.Boolean, ParameterName = "@isAdmin"};
                _paramIsDeleted = new SQLiteParameter {DbType = DbType.Boolean, ParameterName = "@isDeleted"};
                _paramIsNotifiable = new SQLiteParameter { DbType = DbType.Boolean, ParameterName = "@isNotifiable" };
                _paramDateUpdated = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@dateUpdated" };

                _command.Parameters.Add(_paramChatId);
                _command.Parameters.Add(_paramPersonId);
                _command.Parameters.Add(_paramIsAdmin);
                _command.Parameters.Add(_paramIsDeleted);
                _command.Parameters.Add(_paramIsNotifiable);
                _command.Parameters.Add(_paramDateUpdated);
            }

            public async Task UpdateAsync(DChatMember chatMember)
            {
                _paramChatId.Value = chatMember.ChatId;
                _paramPersonId.Value = chatMember.PersonId;
                _paramIsAdmin.Value = chatMember.IsAdmin;
                _paramIsDeleted.Value = chatMember.IsDeleted;
                _paramIsNotifiable.Value = chatMember.IsNotifiable;
                _paramDateUpdated.Value = chatMember.DateUpdatedUtc;
                await _command.ExecuteNonQueryAsync();
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }
    }
}
