/*
 * Moves task chats from the object store into the messages database. It loads people and metadata,
 * finds the Task, chat and chat-message types, and goes through all objects to keep the tasks. For
 * tasks marked as versions, only the chat child link is dropped. For other tasks, the chat's
 * message objects are copied into a new chat with a relation, members and text messages. Then the
 * link, the chat object and its messages are removed from the object store. Helper methods read
 * task attributes by fixed keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.UpdateScripts;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.Common;
using INObject = Welletec.Pilot.DataClasses.INObject;
using DChat = Welletec.Pilot.DataClasses.DChat;

namespace Welletec.Pilot.Server.Messages.UpdateScripts
{
    partial class S20180811 : DatabaseUpdateScript
    {
        /// <summary>
        /// These type names are matched exactly against metadata. Task must exist, while the two
        /// chat types may be absent.
        /// </summary>
        public const string TASK = "Task";
        public const string TASK_CHAT = "Chat_type";
        public const string TASK_CHAT_MESSAGE = "Chat_message_type";

        public override int PragmaToVersion => 20180811;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            var connectionPool = connection.AsConnectionPool();
            // All writers and selectors live for the whole run and are disposed together.
            // Message-side writers use messagesConnection, and object-side ones use connection or
            // its pool.
            using (var chatCreator = new ChatUpdater(messagesConnection))
            using (var chatRelationCreator = new ChatRelationUpdater(messagesConnection))
            using (var messageCreator = new MessageUpdaterBeforeSeq(messagesConnection))
            using (var memberUpdater = new ChatMemberUpdater(messagesConnection))
            using (var metadataSelector = new MetadataSelector(connectionPool))
            using (var objectDeletor = new ObjectDeletor(connection))
            using (var objectSelector = new ObjectSelectorOld(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var personSelector = new PersonSelector(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectSelectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
            {
                // People are loaded once and used to turn executor and auditor positions into
                // persons.
                var people = await personSelector.SelectAsync();

                var metadata = await metadataSelector.SelectAsync();
                // First throws when no type is named Task, which stops the script.
                var taskType = metadata.Types.First(x => x.Name == TASK);
                var chatType = metadata.Types.FirstOrDefault(x => x.Name == TASK_CHAT);
                // Without the chat types there is nothing to migrate, so the script returns
                // without changes.
                if (chatType == null)
                    return;
                var chatMessageType = metadata.Types.FirstOrDefault(x => x.Name == TASK_CHAT_MESSAGE);
                if (chatMessageType == null)
                    return;

                // All objects are enumerated and filtered in memory by type. ToList finishes that
                // enumeration before the loop starts updating and deleting objects.
                var tasks = objectSelectorLimit.EnumerateToUpdate(guidsSelector, CancellationToken.None)
                        .Where(x => x.TypeId == taskType.Id)
                        .ToList();

                foreach (var taskObj in tasks)
                {
                    // Version tasks lose their chat link, but their chat object is neither copied
                    // nor deleted.
                    var isVersion = TaskIsVersion(taskObj);
                    if (isVersion)
                    {
                        taskObj.Children.RemoveAll(x => x.TypeId == chatType.Id);
                        await objectUpdater.UpdateAsync(taskObj);
                    }
                    else
                    {
                        var chat = taskObj.Children.FirstOrDefault(x => x.TypeId == chatType.Id);
                        // A task with no chat child gets the default DChild from FirstOrDefault
                        // and is left untouched.
                        if (chat.Equals(default(DChild)))
                            continue;

                        var chatObj = await objectSelector.SelectAsync(chat.ObjectId);
                        // If the linked chat object cannot be found, the task is left as it is,
                        // including its chat child.
                        if (chatObj == null)
                            continue;
                        // Each message is loaded synchronously, one at a time. Messages whose
                        // object is missing are left out of both the copy and the later deletes.
                        var messages = chatObj.Children
                            .Where(x => x.TypeId == chatMessageType.Id)
                            .Select(x => objectSelector.SelectAsync(x.ObjectId).GetAwaiter().GetResult())
                            .Where(x => x != null)
                            .ToList();

                        // With no messages, no chat is created, but the link and the chat object
                        // are still removed.
                        if (messages.Any())
                            CreateChat(messages, taskObj, chatCreator, chatRelationCreator, messageCreator, memberUpdater, people);
                        // The order is copy, then unlink, then delete, so the data is written to
                        // the messages database before its source objects go away.
                        taskObj.Children.RemoveAll(x => x.TypeId == chatType.Id);
                        await objectUpdater.UpdateAsync(taskObj);

                        await objectDeletor.DeleteAsync(chatObj.Id);
                        foreach (var message in messages)
                        {
                            await objectDeletor.DeleteAsync(message.Id);
                        }
                    }
                }
            }
        }

        private static SQLiteConnection Connect(string filePath, int maxVersion = int.MaxValue)
        {
            var connection = new SQLiteConnection
            {
                ConnectionString = DatabaseSettings.GetConnectionStringBuilder(filePath).ConnectionString
            };
            connection.Open();
            return connection;
        }

        public static string GetTaskTitle(DObject obj)
        {
            // When the title is null or empty, the description is used instead.
            string title = obj.Attributes["Title 578C65E3-A95E-44A5-942A-D3FA04956B82"].StrValue;
            if (!string.IsNullOrEmpty(title))
                return title;
            return obj.Attributes["Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25"].StrValue;
        }

        private static void CreateChat(IEnumerable<DObject> messages, DObject taskObj, ChatUpdater chatCreator, ChatRelationUpdater chatRelationCreator,
            MessageUpdaterBeforeSeq messageCreator, ChatMemberUpdater memberUpdater, System.Collections.Generic.IReadOnlyList<DPerson> people)
        {
            // The caller checks that at least one message exists; the chat's creation date and
            // creator come from the first one.
            var firstMessage = messages.First();
            var chat = new DChat
            {
                Id = Guid.NewGuid(),
                CreationDateUtc = firstMessage.Created,
                CreatorId = firstMessage.CreatorId,
                Type = ChatKind.ObjectRelated,
                Name = GetTaskTitle(taskObj)
            };
            // The chat is written here so that its relation, members and messages can refer to its
            // Id. It is written again at the end.
            chatCreator.ExecuteAsync(chat).GetAwaiter().GetResult();

            var relation = new DChatRelation
            {
                Type = ChatRelationType.Relation,
                ObjectId = taskObj.Id
            };
            // This relation ties the new chat to the task object.
            chatRelationCreator.ExecuteAsync(relation, chat.Id).GetAwaiter().GetResult();
            AddMembers(taskObj, memberUpdater, people, chat);

            foreach (var item in messages)
            {
                var newMessage = new DMessage
                {
                    Id = Guid.NewGuid(),
                    ChatId = chat.Id,
                    CreatorId = item.CreatorId,
                    Type = MessageType.TextMessage,
                    LocalDate = item.Created,
                    ServerDate = item.Created
                };

                var attachments = GetMessageAttachments(item);
                // Each attachment target becomes an Attach relation bound to this message's Id.
                var chatRelations = attachments.Select(attachment => new DChatRelation
                {
                    Type = ChatRelationType.Attach,
                    ObjectId = attachment,
                    MessageId = newMessage.Id
                }).ToList();

                var messageData = new DTextMessageData
                {
                    Text = GetMessageText(item),
                    Attachments = chatRelations
                };
                // The text and attachments are packed into the message before it is inserted.
                Welletec.Pilot.Common.DMessageExtensions.SetTextData(newMessage, messageData);

                messageCreator.ExecuteAsync(newMessage).GetAwaiter().GetResult();
                // After the loop, LastMessageId holds the Id of the last message in the given
                // order.
                chat.LastMessageId = newMessage.Id;
            }
            // The second call passes the same chat, now carrying LastMessageId.
            chatCreator.ExecuteAsync(chat).GetAwaiter().GetResult();
        }

        public static int GetExecutorPosition(INObject obj)
        {
            // int.Parse with the invariant culture throws FormatException when the text is not an
            // integer, which stops the script.
            return int.Parse(obj.Attributes["Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"].ToString(), CultureInfo.InvariantCulture);
        }

        public static IEnumerable<int> GetAuditorPositions(INObject obj)
        {
            const string CC_KEY = "TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7";
            DValue value;
            // A missing key, a null value or a null array each give an empty list.
            if (!obj.Attributes.TryGetValue(CC_KEY, out value))
                return new List<int>();
            if (value == null)
                return new List<int>();
            if (value.ArrayValue == null)
                return new List<int>();
            // Select is lazy, so the strings are parsed only when AddMembers iterates them, and
            // parse errors appear there.
            return value.ArrayValue.Select(a => int.Parse(a, CultureInfo.InvariantCulture));
        }

        private static void AddMembers(DObject taskObj, ChatMemberUpdater memberUpdater, System.Collections.Generic.IReadOnlyList<DPerson> people, DChat chat)
        {
            //add author
            var creator = new DChatMember
            {
                ChatId = chat.Id,
                DateUpdatedUtc = taskObj.Created,
                IsAdmin = true,
                PersonId = taskObj.CreatorId
            };
            memberUpdater.UpdateAsync(creator).GetAwaiter().GetResult();

            //add executor
            AddPersonOnPosition(GetExecutorPosition(taskObj), memberUpdater, people, chat, taskObj.Created, taskObj.CreatorId);
            
            //add auditors
            foreach (var auditor in GetAuditorPositions(taskObj))
            {
                AddPersonOnPosition(auditor, memberUpdater, people, chat, taskObj.Created, taskObj.CreatorId);
            }
        }
        private static void AddPersonOnPosition(int positionId, ChatMemberUpdater memberUpdater, System.Collections.Generic.IReadOnlyList<DPerson> people, DChat chat, DateTime date, int creatorId)
        {
            // Only a person's first position is compared, and a person with no positions compares
            // as 0. When no one matches, the position is skipped, and so is the creator, whose
            // admin row is already written.
            var targetPerson = people.FirstOrDefault(x => x.Positions.FirstOrDefault() == positionId);
            if (targetPerson != null && targetPerson.Id != creatorId)
            {
                var personOnPosition = new DChatMember
                {
                    ChatId = chat.Id,
                    DateUpdatedUtc = date,
                    PersonId = targetPerson.Id
                };
                memberUpdater.UpdateAsync(personOnPosition).GetAwaiter().GetResult();
            }
        }

        private static bool TaskIsVersion(DObject obj)
        {
            const string TASK_IS_VERSION_KEY = "TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD";
            if (obj.Attributes.TryGetValue(TASK_IS_VERSION_KEY, out var value))
            {
                // A missing key means the task is not a version.
                return Convert.ToBoolean(value.Value);
            }
            return false;
        }

        private static string GetMessageText(DObject messageObj)
        {
            const string ATTRIBUTE_KEY = "Task_message_text 05DD1EC5-6BC6-4901-B008-B1B648EC6ACD";
            if (messageObj.Attributes.TryGetValue(ATTRIBUTE_KEY, out var value))
            {
                return value.StrValue;
            }
            // A missing text attribute gives a message with null text.
            return null;
        }

        private static IEnumerable<Guid> GetMessageAttachments(DObject messageObj)
        {
            // The sequence is lazy and keeps only MessageAttachments relations, yielding their
            // target ids.
            return messageObj.Relations
                .Where(x => x.Type == RelationType.MessageAttachments)
                .Select(x => x.TargetId);
        }
    }
}
