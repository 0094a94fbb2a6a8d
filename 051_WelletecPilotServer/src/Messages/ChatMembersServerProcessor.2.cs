/*
 * Applies ChatMembers messages to stored memberships and, for meta chats, folds the chat into an
 * existing personal chat. Each change is merged into the stored member, or into a new notifiable
 * one, and saved. Suppose a meta chat gains a person who already has a separate personal chat with
 * the meta chat's creator. Then every meta chat member is marked deleted, and two messages for
 * that personal chat are returned: one carries this chat's data and one repeats the changes.
 * ChatMemberExtension separately decides whether a member is notified about a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using static Welletec.Pilot.Server.Messages.ChatMemberExtension;

namespace Welletec.Pilot.Server.Messages
{
    internal class ChatMembersServerProcessor : MessageProcessor
    {
        private readonly IMessageStorage _storage;

        public ChatMembersServerProcessor(IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] { MessageType.ChatMembers };

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage nm)
        {
            var message = nm.Message;
            var chat = await _storage.SelectChatAsync(message.ChatId);
            // Messages for a chat that is not in storage are dropped without producing anything.
            if (chat == null)
                return new List<DMessage>();
            
            var chatMembersData = message.GetMessageData<DChatMembersData>();

            var duplicatedChat = new DChatInfo();
            if (chat.Type == ChatKind.meta)
            {
                // Only the first added person is checked; later additions in the same message do
                // not trigger the lookup.
                var change = chatMembersData.Changes.FirstOrDefault(x => x.IsAdded ?? false);
                if (change != null)
                {
                    duplicatedChat = await _storage.LoadPersonalChatAsync(change.PersonId, chat.CreatorId);
                    // A personal chat that is this very chat is not treated as a duplicate, so the
                    // empty DChatInfo is restored.
                    if (duplicatedChat.Chat.Id == nm.Message.ChatId)
                        duplicatedChat = new DChatInfo();
                }
            }
            
            foreach (var change in chatMembersData.Changes)
            {
                // A null field in a change keeps the current value, and a member who is not yet
                // stored starts as notifiable. For example, a change with IsAdmin true and all
                // other fields null turns an existing viewer-only member into an admin who stays
                // viewer-only.
                var member = await _storage.GetChatMemberAsync(message.ChatId, change.PersonId)
                             ?? new DChatMember { PersonId = change.PersonId, ChatId = message.ChatId, IsNotifiable = true };
                member.IsAdmin = change.IsAdmin ?? member.IsAdmin;
                member.IsViewerOnly = change.IsViewerOnly ?? member.IsViewerOnly;
                member.IsNotifiable = change.IsNotifiable ?? member.IsNotifiable;
                // Once a duplicate personal chat has been found, every changed member is stored as
                // deleted, whatever the change asked for.
                if (duplicatedChat.Chat.Id != Guid.Empty)
                    member.IsDeleted = true;
                else
                    member.IsDeleted = change.IsDeleted ?? member.IsDeleted;
                await _storage.UpdateChatMemberAsync(member);
            }

            if (duplicatedChat.Chat.Id != Guid.Empty)
            {
                // Every member still active in the meta chat is marked deleted, so the meta chat
                // is left with no active members.
                var members = await _storage.GetChatMembersAsync(message.ChatId, DateTime.MinValue);
                foreach (var member in members.Where(x=>!x.IsDeleted))
                {
                    member.IsDeleted = true;
                    await _storage.UpdateChatMemberAsync(member);
                }
                
                //историю переместим в существующий дублирующий чат
                //сообщение содержит значение имени старого сменившегося чата
                var chatCreatedMessage = new DMessage
                {
                    Id = Guid.NewGuid(),
                    Type = MessageType.Chat,
                    CreatorId = duplicatedChat.Chat.CreatorId,
                    LocalDate = duplicatedChat.Chat.CreationDateUtc,
                    ServerDate = DateTime.UtcNow
                };
                // The chat data comes from the meta chat, but the message is addressed to the
                // personal chat and dated at that chat's creation.
                chatCreatedMessage.SetChatData(chat);
                chatCreatedMessage.ChatId = duplicatedChat.Chat.Id;

                var removeGroupMessage = new DMessage { 
                    Id = Guid.NewGuid(), 
                    ChatId = duplicatedChat.Chat.Id, 
                    Type = MessageType.ChatMembers, 
                    CreatorId = duplicatedChat.Chat.CreatorId, 
                    ServerDate = DateTime.UtcNow,
                    LocalDate = duplicatedChat.Chat.CreationDateUtc };
                removeGroupMessage.SetMessageData(chatMembersData);
                return new List<DMessage> {chatCreatedMessage, removeGroupMessage};
            }
            return new List<DMessage>();
        }
    }

    static class ChatMemberExtension
    {
        /// <summary>
        /// Checks its rules in order. A notifiable, undeleted member is told about every Base or
        /// TaskResult message, and a deleted member about nothing. Otherwise the member is told
        /// when mentioned in a Base or TaskResult text, when a TaskResult belongs to a task they
        /// created, or when a TaskComment mentions them but the thread's latest comment does not.
        /// </summary>
        public static async Task<bool> IsNotifiableAsync(this DChatMember member, INMessage message, Func<Guid, Task<INMessage>> loadMessage, Func<int, Task<INPerson>> loadPerson)
        {
            
            if (member.IsNotifiable && !member.IsDeleted)
            {
                if (message.Type == MessageType.Base ||  message.Type == MessageType.TaskResult)
                {
                    return true;
                }
            }
            if (member.IsDeleted)
                return false;
            if (message.Type == MessageType.Base || message.Type == MessageType.TaskResult)
            {
                var data = message.GetMessageData<DTextMessageData>();
                var person = await loadPerson(member.PersonId);
                if (MessageMentions.IsPersonMentioned(data, person.Login))
                {
                    return true;
                }
            }

            if (message.Type == MessageType.TaskResult)
            {
                if (message.RelatedMessageId != null)
                {
                    var taskMessage = await loadMessage(message.RelatedMessageId.Value);
                    if (taskMessage.CreatorId == member.PersonId)
                        return true;
                }
            }

            if (message.Type == MessageType.TaskComment)
            {
                if (message.RelatedMessageId != null)
                {
                    var data = message.GetMessageData<DTextMessageData>();
                    var person = await loadPerson(member.PersonId);
                    if (MessageMentions.IsPersonMentioned(data, person.Login))
                    {
                        var taskMessage = await loadMessage(message.RelatedMessageId.Value);
                        // The newest dated TaskComment stands for the end of the thread, or the
                        // task itself when it has none. If that text also mentions the person's
                        // login, the result is false; if it does not, the result is true.
                        var lastTaskComment = taskMessage.RelatedMessages
                            .Where(x => x.Type == MessageType.TaskComment && x.ServerDate != null)
                            .OrderByDescending(x => x.ServerDate.Value)
                            .FirstOrDefault();

                        var lastTaskCommentData =
                            (lastTaskComment ?? taskMessage).GetMessageData<DTextMessageData>();
                        //не уведомляем, если был упомянут в конце ветки
                        if (lastTaskCommentData?.Text != null && !MessageMentions.IsPersonMentioned(lastTaskCommentData, person.Login))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
