/*
 * Applies a member-change message to a stored chat. For a group chat that duplicates an existing
 * personal chat, it also retires the group and redirects its content. Each change is merged into
 * the stored member, or into a new notifiable one, and null fields keep their current value. When
 * a duplicate personal chat is found, every member of this chat ends up deleted and two follow-up
 * messages are returned, a chat creation and the same member changes, both addressed to the
 * personal chat.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using System.Linq;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Обработка сообщении об изменениях параметров участников чата на стороне сервера
    /// </summary>
    class ChatMembersServerProcessor : MessageProcessor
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
            // Messages for a chat not found in storage are ignored.
            if (chat == null)
                return new List<DMessage>();

            var chatMembersData = message.GetMessageData<DChatMembersData>();

            var duplicatedChat = new DChatInfo();

            if (chat.Type == ChatKind.Group)
            {
                // Only the first added person is looked up. A personal chat between that person
                // and the group's creator counts as the duplicate, unless it is this very chat.
                var addedPerson = chatMembersData.Changes.FirstOrDefault(x => x.IsAdded == true);
                if (addedPerson != null)
                {
                    duplicatedChat = await _storage.LoadPersonalChatAsync(addedPerson.PersonId, chat.CreatorId);
                    if (duplicatedChat.Chat.Id == nm.Message.ChatId)
                        duplicatedChat = new DChatInfo();
                }
            }

            foreach (var change in chatMembersData.Changes)
            {
                var memberToChange = await _storage.GetChatMemberAsync(message.ChatId, change.PersonId);
                memberToChange ??= new DChatMember { PersonId = change.PersonId, ChatId = message.ChatId, IsNotifiable = true };

                // A null field in a change means keep the current value. For example, a null
                // IsAdmin leaves an existing admin flag as it is, and a member created here starts
                // notifiable.
                memberToChange.IsAdmin = change.IsAdmin ?? memberToChange.IsAdmin;
                memberToChange.IsViewerOnly = change.IsViewerOnly ?? memberToChange.IsViewerOnly;
                memberToChange.IsNotifiable = change.IsNotifiable ?? memberToChange.IsNotifiable;

                // While a duplicate exists, every changed member is marked deleted whatever the
                // change says.
                if (duplicatedChat.Chat.Id != System.Guid.Empty)
                    memberToChange.IsDeleted = true;
                else
                    memberToChange.IsDeleted = change.IsDeleted ?? memberToChange.IsDeleted;

                await _storage.UpdateChatMemberAsync(memberToChange);
            }

            if (duplicatedChat.Chat.Id != System.Guid.Empty)
            {
                // Also deletes members not named in the changes, so the group chat is left with no
                // active members.
                var members = await _storage.GetChatMembersAsync(message.ChatId, System.DateTime.MinValue, false, false);
                foreach (var member in members.Where(x => !x.IsDeleted))
                {
                    member.IsDeleted = true;
                    await _storage.UpdateChatMemberAsync(member);
                }

                var chatCreationMessage = new DMessage
                {
                    Id = System.Guid.NewGuid(),
                    Type = MessageType.ChatCreation,
                    CreatorId = duplicatedChat.Chat.CreatorId,
                    LocalDate = duplicatedChat.Chat.CreationDateUtc,
                    ServerDate = System.DateTime.UtcNow
                };
                // The creation message carries this chat's data, but ChatId addresses it to the
                // personal chat.
                chatCreationMessage.SetChatData(chat);
                chatCreationMessage.ChatId = duplicatedChat.Chat.Id;

                var chatMemberMessage = new DMessage
                {
                    Id = System.Guid.NewGuid(),
                    ChatId = duplicatedChat.Chat.Id,
                    Type = MessageType.ChatMembers,
                    CreatorId = duplicatedChat.Chat.CreatorId,
                    ServerDate = System.DateTime.UtcNow,
                    LocalDate = duplicatedChat.Chat.CreationDateUtc
                };
                chatMemberMessage.SetMessageData(chatMembersData);

                return new List<DMessage> { chatCreationMessage, chatMemberMessage };
            }

            return new List<DMessage>();
        }
    }
}
