/*
 * Builds chat messages and sends each one through an async messages backend. Every message is
 * stamped by `CreateMessageBody` with a new or given id, the current person as creator and a UTC
 * local date, and then gets a typed payload. Member changes are queued by `NewMember` and
 * `EditMember` and sent together by `SendChatMembersMessageAsync`, which empties the queue.
 * `MessageModifier` wraps a synchronous backend in an adapter and blocks on each async call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.DataModifier
{
    public class MessageModifierAsync : IMessageModifierAsync
    {
        private readonly IMessagesBackendAsync _backend;
        private readonly int _currentPersonId;
        /// <summary>
        /// Pending member builders: filled by `EditMember` and `NewMember`, read and cleared by
        /// `SendChatMembersMessageAsync`.
        /// </summary>
        private readonly List<IMemberChangeProvider> _memberBuilders = new List<IMemberChangeProvider>();

        public MessageModifierAsync(IMessagesBackendAsync backend, int currentPersonId)
        {
            _backend = backend;
            _currentPersonId = currentPersonId;
        }

        public async Task<INChatInfo> SendCreateChatMessageAsync(Guid chatId, string name, string description = null, ChatKind chatKind = ChatKind.Group)
        {
            // For group chats this also sends a relation message; the result is built from the
            // creation message and has zero unread messages.
            var message = await CreateChatMessageAsync(chatId, chatKind, name, description);
            return CreateChatInfo(message.Dto);
        }

        public async Task<INChatInfo> SendCreatePersonalChatMessageAsync(int personId)
        {
            // The chat gets a fresh id and takes the person id as its name, so person 42 yields a
            // chat named "42". A member message then adds that person.
            var chatMessage = await CreateChatMessageAsync(Guid.NewGuid(), ChatKind.Personal, personId.ToString());
            await SendChangeMemberMessageAsync(chatMessage.ChatId, personId);
            // The returned info comes from the creation message only; the member message sent
            // after it is not reflected.
            return CreateChatInfo(chatMessage);
        }

        public async Task<INChatInfo> SendRenameChatMessageAsync(INChat chat, string name, string description)
        {
            // The change is applied to a clone, so the passed chat object keeps its old name and
            // description.
            var newChat = chat.Dto.Clone();
            newChat.Name = name;
            newChat.Description = description;
            var chatMessage = CreateMessageBody(chat.Id, MessageType.ChatChanged, Guid.NewGuid());
            // `LastMessageId` points to the change message before the payload is attached, so the
            // sent chat data carries it.
            newChat.LastMessageId = chatMessage.Id;

            var chatChange = new DChatChange
            {
                Chat = newChat
            };
            // `String.Equals` here is ordinal and case-sensitive, and two nulls count as equal.
            // Changing only the description therefore sets only `IsDescriptionChanged`.
            if (!String.Equals(chat.Dto.Name, newChat.Name))
                chatChange.IsRenamed = true;
            if (!String.Equals(chat.Dto.Description, newChat.Description))
                chatChange.IsDescriptionChanged = true;

            chatMessage.SetChatChangeData(chatChange);
            await _backend.SendMessageAsync(chatMessage);
            
            // Built locally from the clone and the sent message rather than read back from the
            // backend.
            var info = new DChatInfo
            {
                Chat = newChat,
                LastMessage = chatMessage,
                UnreadMessagesNumber = 0
            };
            return info;
        }

        /// <summary>
        /// All public text overloads end in the private one below. Defaults are a new message id,
        /// `IsReadOnly` false and `IsMarkdown` null, so "not given" stays distinct from an explicit
        /// false.
        /// </summary>
        public async Task<INMessage> SendTextMessageAsync(Guid chatId, string text, List<Guid> attachmentIds)
        {
            return await SendTextMessageAsync(chatId, text, attachmentIds, Guid.NewGuid());
        }

        public async Task<INMessage> SendTextMessageAsync(Guid chatId, string text, List<Guid> attachmentIds, Guid id)
        {
            return await SendTextMessageAsync(chatId, text, attachmentIds, id, false);
        }

        public Task<INMessage> SendTextMessageAsync(Guid chatId, string text, List<Guid> attachmentIds, Guid id, bool isReadOnly)
        {
            return SendTextMessageAsync(chatId, text, attachmentIds, id, isReadOnly, null);
        }

        public Task<INMessage> SendTextMessageAsync(Guid chatId, string text, List<Guid> attachmentIds, bool isMarkdown)
        {
            return SendTextMessageAsync(chatId, text, attachmentIds, Guid.NewGuid(), false, isMarkdown);
        }

        private async Task<INMessage> SendTextMessageAsync(Guid chatId, string text, List<Guid> attachmentIds, Guid id, bool isReadOnly, bool? isMarkdown)
        {
            var message = CreateMessageBody(chatId, MessageType.TextMessage, id);
            var data = new DTextMessageData
            {
                Text = text,
                IsReadOnly = isReadOnly,
                IsMarkdown = isMarkdown
            };
            // A null id list leaves `Attachments` null, while an empty list gives an empty one.
            // Each relation points at this message's id.
            var messageAttachmentsRelations = attachmentIds?.Select(x => new DChatRelation()
            {
                Type = ChatRelationType.Attach,
                ObjectId = x,
                MessageId = id,
                IsDeleted = false
            }).ToList();

            data.Attachments = messageAttachmentsRelations;
            message.SetTextData(data);

            // The message is sent before it is returned; a backend failure propagates and nothing
            // is returned.
            await _backend.SendMessageAsync(message);
            return message;
        }

        public IMemberChangeBuilder EditMember(Guid chatId, int personId)
        {
            // The builder is queued before it is returned, so setter calls made afterwards still
            // reach the batch.
            var builder = new MemberChangeBuilder(chatId, personId);
            _memberBuilders.Add(builder);
            return builder;
        }

        public IMemberChangeBuilder NewMember(Guid chatId, int personId)
        {
            // Same as `EditMember`, but the change is flagged as an added member.
            var builder = new NewMemberChangeBuilder(chatId, personId);
            _memberBuilders.Add(builder);
            return builder;
        }

        public async Task SendChatMembersMessageAsync(string title, DateTime? serverDateTime = null)
        {
            var fisrtBuilder = _memberBuilders.FirstOrDefault();
            // An empty queue sends nothing.
            if (fisrtBuilder == null)
                return;

            var chatId = Guid.Empty;
            var memberData = new DChatMembersData()
            {
                Title = title
            };

            // Every queued change goes into one message; the chat id is taken from the builders'
            // change pairs.
            foreach (var builder in _memberBuilders)
            {
                var change = builder.GetChange();
                memberData.Changes.Add(change.Item2);
                chatId = change.Item1;
            }
            var message = CreateMessageBody(chatId, MessageType.ChatMembers, Guid.NewGuid());
            // The given server date, or null, is assigned as is and replaces nothing else on the
            // message.
            message.ServerDate = serverDateTime;
            message.SetMessageData(memberData);

            await _backend.SendMessageAsync(message);
            // Online checks run one person at a time, in the order the changes were queued.
            foreach (var memberDataChange in memberData.Changes)
            {
                await _backend.CheckIsOnlineAsync(memberDataChange.PersonId);
            }
            // The queue is cleared only after the send and all checks succeed; if any of them
            // throws, the builders stay queued for the next call.
            _memberBuilders.Clear();
        }

        public async Task SendReadMessageAsync(Guid chatId, Guid messageId)
        {
            var readMessage = CreateMessageBody(chatId, MessageType.MessageRead, Guid.NewGuid());
            // The marker refers to the message that was read through `RelatedMessageId`; it
            // carries no payload.
            readMessage.RelatedMessageId = messageId;
            await _backend.SendMessageAsync(readMessage);
        }

        public Task<INMessage> SendEditTextMessageAsync(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds)
        {
            return SendEditTextMessageAsync(chatId, messageId, newText, attachmentIds, null);
        }

        public Task<INMessage> SendEditTextMessageAsync(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds, bool isMarkdown)
        {
            return SendEditTextMessageAsync(chatId, messageId, newText, attachmentIds, (bool?)isMarkdown);
        }

        private async Task<INMessage> SendEditTextMessageAsync(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds, bool? isMarkdown)
        {
            // An edit is a new message with its own id. `RelatedMessageId` points to the edited
            // message.
            var message = CreateMessageBody(chatId, MessageType.EditTextMessage, Guid.NewGuid());
            message.RelatedMessageId = messageId;
            var data = new DTextMessageData
            {
                Text = newText,
                IsMarkdown = isMarkdown
            };
            // Attachment relations reference the edit message's id, not the edited message's.
            var messageAttachmentsRelations = attachmentIds?.Select(x => new DChatRelation()
            {
                Type = ChatRelationType.Attach,
                ObjectId = x,
                MessageId = message.Id,
                IsDeleted = false
            }).ToList();

            data.Attachments = messageAttachmentsRelations;

            message.SetTextData(data);

            await _backend.SendMessageAsync(message);
            return message;
        }

        public Task<INMessage> SendReplyTextMessageAsync(Guid chatId, Guid messageId, string text, List<Guid> attachmentIds)
        {
            return SendReplyTextMessageAsync(chatId, messageId, text, attachmentIds, null);
        }

        public Task<INMessage> SendReplyTextMessageAsync(Guid chatId, Guid messageId, string text, List<Guid> attachmentIds, bool isMarkdown)
        {
            return SendReplyTextMessageAsync(chatId, messageId, text, attachmentIds, (bool?)isMarkdown);
        }

        private async Task<INMessage> SendReplyTextMessageAsync(Guid chatId, Guid messageId, string text, List<Guid> attachmentIds, bool? isMarkdown)
        {
            // A reply is a `MessageAnswer` message linked to the answered one. Attachments are
            // handled as for edits.
            var message = CreateMessageBody(chatId, MessageType.MessageAnswer, Guid.NewGuid());
            message.RelatedMessageId = messageId;
            var data = new DTextMessageData()
            {
                Text = text,
                IsMarkdown = isMarkdown
            };
            var messageAttachmentsRelations = attachmentIds?.Select(x => new DChatRelation()
            {
                Type = ChatRelationType.Attach,
                ObjectId = x,
                MessageId = message.Id,
                IsDeleted = false
            }).ToList();

            data.Attachments = messageAttachmentsRelations;

            message.SetTextData(data);
            await _backend.SendMessageAsync(message);
            return message;
        }

        public async Task<INMessage> SendReactionMessageAsync(Guid chatId, Guid messageId, IEnumerable<string> emojis)
        {
            var message = CreateMessageBody(chatId, MessageType.MessageReaction, Guid.NewGuid());
            message.RelatedMessageId = messageId;
            // The emoji payload is attached by `MessageReactions.SetReactionData` before sending.
            MessageReactions.SetReactionData(message, emojis);
            await _backend.SendMessageAsync(message);
            return message;
        }

        public async Task SendDropUnreadCounterMessageAsync(Guid chatId, Guid relatedMsgId)
        {
            var dropMessage = CreateMessageBody(chatId, MessageType.MessageDropUnreadCounter, Guid.NewGuid());
            // Carries the related message id only, with no payload.
            dropMessage.RelatedMessageId = relatedMsgId;
            await _backend.SendMessageAsync(dropMessage);
        }

        public async Task SendAddRelationMessagesAsync(Guid chatId, IEnumerable<Guid> objectIds, ChatRelationType relationType)
        {
            // Sends one relation message per object id, each awaited before the next. An empty
            // sequence sends nothing. A failure leaves the earlier messages already sent.
            foreach (var relatedObjectId in objectIds)
            {
                var relationMessage = CreateMessageBody(chatId, MessageType.ChatRelation, Guid.NewGuid());
                var relation = new DChatRelation
                {
                    IsDeleted = false,
                    Type = relationType,
                    ObjectId = relatedObjectId,
                    MessageId = relationMessage.Id,
                };

                relationMessage.SetMessageData(relation);
                await _backend.SendMessageAsync(relationMessage);
            }
        }

        private async Task<INMessage> CreateChatMessageAsync(Guid chatId, ChatKind kind, string name, string description = null)
        {
            // The creator and UTC creation time come from this modifier, not from the caller.
            var chat = new DChat()
            {
                Id = chatId,
                Name = name,
                Description = description,
                Type = kind,
                CreatorId = _currentPersonId,
                CreationDateUtc = DateTime.UtcNow
            };

            var chatMessage = CreateMessageBody(chat.Id, MessageType.ChatCreation, Guid.NewGuid());
            // Set before `SetChatData`, so the payload records the creation message as the chat's
            // last message.
            chat.LastMessageId = chatMessage.Id;
            chatMessage.SetChatData(chat);
            await _backend.SendMessageAsync(chatMessage);

            // Group chats also get a relation to themselves, with the chat id as the related
            // object; other kinds do not.
            if (kind == ChatKind.Group)
                await SendAddRelationMessagesAsync(chatId, new[] { chatId }, ChatRelationType.Relation);


            return chatMessage;
        }

        private async Task SendChangeMemberMessageAsync(Guid chatId, int personId)
        {
            var message = CreateMessageBody(chatId, MessageType.ChatMembers, Guid.NewGuid());
            // A single added member with notifications on. `IsAdmin` is left at its default.
            var change = new DMemberChange
            {
                PersonId = personId,
                IsNotifiable = true,
                IsAdded = true,
                IsViewerOnly = false
            };
            var memberData = new DChatMembersData();
            memberData.Changes.Add(change);
            message.SetMessageData(memberData);
            await _backend.SendMessageAsync(message);
        }

        private DMessage CreateMessageBody(Guid chatId, MessageType type, Guid id)
        {
            var message = new DMessage
            {
                Id = id,
                Type = type,
                LocalDate = DateTime.UtcNow,
                CreatorId = _currentPersonId,
                ChatId = chatId
            };
            return message;
        }

        private DChatInfo CreateChatInfo(INMessage chatCreatingMessage)
        {
            // Reads the chat back out of the creation message's payload.
            var chat = chatCreatingMessage.GetMessageData<DChat>();
            var info = new DChatInfo
            {
                Chat = chat,
                LastMessage = chatCreatingMessage.Dto,
                UnreadMessagesNumber = 0
            };

            return info;
        }
    }

    /// <summary>
    /// A synchronous facade over `MessageModifierAsync` that delegates every call to it.
    /// </summary>
    public class MessageModifier : IMessageModifier
    {
        private readonly IMessageModifierAsync _modifier;

        public MessageModifier(IMessagesBackend backend, int currentPersonId)
        {
            // The synchronous backend is wrapped in an adapter so the async modifier can drive it.
            var adapter = new MessagesBackendAsyncAdapter(backend);
            _modifier = new MessageModifierAsync(adapter, currentPersonId);
        }

        public INChatInfo SendCreateChatMessage(Guid chatId, string name, string description = null, ChatKind chatKind = ChatKind.Group)
        {
            // `GetAwaiter().GetResult()` blocks the calling thread until the task finishes and
            // rethrows its exception directly rather than as an `AggregateException`.
            return _modifier.SendCreateChatMessageAsync(chatId, name, description, chatKind).GetAwaiter().GetResult();
        }

        public INChatInfo SendCreatePersonalChatMessage(int personId)
        {
            return _modifier.SendCreatePersonalChatMessageAsync(personId).GetAwaiter().GetResult();
        }

        public INChatInfo SendRenameChatMessage(INChat chat, string name, string description)
        {
            return _modifier.SendRenameChatMessageAsync(chat, name, description).GetAwaiter().GetResult();
        }

        public INMessage SendTextMessage(Guid chatId, string text, List<Guid> attachmentIds)
        {
            return _modifier.SendTextMessageAsync(chatId, text, attachmentIds).GetAwaiter().GetResult();
        }

        public INMessage SendTextMessage(Guid chatId, string text, List<Guid> attachmentIds, Guid messageId)
        {
            return _modifier.SendTextMessageAsync(chatId, text, attachmentIds, messageId).GetAwaiter().GetResult();
        }

        public INMessage SendTextMessage(Guid chatId, string text, List<Guid> attachmentIds, Guid messageId, bool isReadOnly)
        {
            return _modifier.SendTextMessageAsync(chatId, text, attachmentIds, messageId, isReadOnly).GetAwaiter().GetResult();
        }

        public INMessage SendTextMessage(Guid chatId, string text, List<Guid> attachmentIds, bool isMarkdown)
        {
            return _modifier.SendTextMessageAsync(chatId, text, attachmentIds, isMarkdown).GetAwaiter().GetResult();
        }

        public INMessage SendEditTextMessage(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds)
        {
            return _modifier.SendEditTextMessageAsync(chatId, messageId, newText, attachmentIds).GetAwaiter().GetResult();
        }

        public INMessage SendEditTextMessage(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds,
            bool isMarkdown)
        {
            return _modifier.SendEditTextMessageAsync(chatId, messageId, newText, attachmentIds, isMarkdown)
                .GetAwaiter().GetResult();
        }

        public INMessage SendReplyTextMessage(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds)
        {
            return _modifier.SendReplyTextMessageAsync(chatId, messageId, newText, attachmentIds).GetAwaiter().GetResult();
        }

        public INMessage SendReplyTextMessage(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds,
            bool isMarkdown)
        {
            return _modifier.SendReplyTextMessageAsync(chatId, messageId, newText, attachmentIds, isMarkdown)
                .GetAwaiter().GetResult();
        }

        public INMessage SendReactionMessage(Guid chatId, Guid messageId, IEnumerable<string> emojis)
        {
            return _modifier.SendReactionMessageAsync(chatId, messageId, emojis).GetAwaiter().GetResult();
        }

        public IMemberChangeBuilder NewMember(Guid chatId, int personId)
        {
            // The builder is queued inside the wrapped modifier, so `SendChatMembersMessage` on
            // this object sends it.
            return _modifier.NewMember(chatId, personId);
        }

        public IMemberChangeBuilder EditMember(Guid chatId, int personId)
        {
            return _modifier.EditMember(chatId, personId);
        }

        public void SendChatMembersMessage(string chatName, DateTime? serverDateTime = null)
        {
            // The string passed as `chatName` becomes the members message title.
            _modifier.SendChatMembersMessageAsync(chatName, serverDateTime).GetAwaiter().GetResult();
        }

        public void SendReadMessage(Guid chatId, Guid messageId)
        {
            _modifier.SendReadMessageAsync(chatId, messageId).GetAwaiter().GetResult();
        }

        public void SendDropUnreadCounterMessage(Guid chatId, Guid relatedMsgId)
        {
            _modifier.SendDropUnreadCounterMessageAsync(chatId, relatedMsgId).GetAwaiter().GetResult();
        }

        public void SendAddRelationMessages(Guid chatId, IEnumerable<Guid> objectIds, ChatRelationType relationType)
        {
            _modifier.SendAddRelationMessagesAsync(chatId, objectIds, relationType).GetAwaiter().GetResult();
        }
    }
}
