/*
 * Applies a ChatMembers message, a list of per-person membership changes, to a chat's stored
 * members. For a personal chat it first looks, for each newly added person, for another personal
 * chat between that person and the creator, and merges any such duplicate into this one. It then
 * raises added or removed notifications when a change targets the current person. Finally it
 * writes every change onto the matching member row, creating the row if needed. Only the merge
 * step produces the returned messages; all other work goes straight to storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    internal class ChatMembersLocalProcessor : MessageLocalProcessor
    {
        public ChatMembersLocalProcessor(
            IMessageStorage storage,
            int personId,
            IRemoteNotificationListener notificationListener)
            : base(storage, personId, notificationListener)
        {
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[]
        {
            MessageType.ChatMembers
        };

        protected override Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage nm)
        {
            var message = nm.Message;
            var result = new List<DMessage>();
            var data = message.GetMessageData<DChatMembersData>();
            var dChatMembers = _storage.GetChatMembers(message.ChatId, DateTime.MinValue, false);

            var chatInfo = GetChatInfo(nm.Message);
            if (chatInfo.Chat.Type == ChatKind.Personal)
            {
                // IsAdded is nullable, so only changes that explicitly set it true count as
                // additions; null or false changes are skipped.
                var adds = data.Changes.Where(x => x.IsAdded == true);
                foreach (var change in adds)
                {
                    // The creator is skipped, so the lookup below always pairs the creator with
                    // some other person.
                    if (change.PersonId == chatInfo.Chat.CreatorId)
                        continue;

                    var duplicatedChat = _storage.LoadPersonalChat(change.PersonId, chatInfo.Chat.CreatorId);
                    // A found chat that carries this message's own id is the current chat, not a
                    // duplicate, and must not be merged into itself.
                    if (duplicatedChat != null && duplicatedChat.Chat.Id != message.ChatId)
                    {
                        result.AddRange(MergeChats(duplicatedChat, chatInfo.Chat.Id));
                    }
                }
            }

            // Only the first change for the current person is examined. Both flags are checked
            // independently, so a change that sets both raises both notifications.
            var own = data.Changes.FirstOrDefault(c => c.PersonId.Equals(_personId));
            if (own != null)
            {
                if (own.IsAdded == true)
                    MakeNotification(nm, NotificationChangeKind.AddedToChat, data.Title);
                if (own.IsDeleted == true) // current person was removed
                {
                    MakeNotification(nm, NotificationChangeKind.RemovedFromChat, data.Title, false);
                }
            }

            foreach (var change in data.Changes)
            {
                var member = dChatMembers.FirstOrDefault(m => m.PersonId == change.PersonId) ?? new DChatMember { PersonId = change.PersonId, ChatId = message.ChatId, IsNotifiable = true };
                // This compares against the member's stored IsViewerOnly, so it has to run before
                // the assignments below overwrite that value. Example: stored false and change
                // true sets the chat info's IsViewerOnly to true and saves it; an equal or null
                // value leaves the chat info alone.
                if (change.PersonId.Equals(_personId) && change.IsViewerOnly != null && member.IsViewerOnly != change.IsViewerOnly.Value)
                {
                    chatInfo.IsViewerOnly = change.IsViewerOnly.Value;
                    _storage.UpdateChatInfo(chatInfo, false);
                }
                // Each flag in the change is nullable, and null keeps the member's current value.
                // A change that carries only IsAdmin therefore leaves the other flags untouched.
                member.IsDeleted = change.IsDeleted ?? member.IsDeleted;
                member.IsAdmin = change.IsAdmin ?? member.IsAdmin;
                member.IsNotifiable = change.IsNotifiable ?? member.IsNotifiable;
                member.IsViewerOnly = change.IsViewerOnly ?? member.IsViewerOnly;
                _storage.UpdateChatMember(member);
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Retires the duplicate chat. Each of its members is flagged deleted in storage, and a
        /// ChatMembers removal message is built per member, authored by the duplicate's creator and
        /// stamped with the current UTC local date. Text messages from the duplicate are then
        /// re-pointed to chatId; other message types stay with the duplicate.
        /// </summary>
        private List<DMessage> MergeChats(INChatInfo duplicatedChat, Guid chatId)
        {
            var result = new List<DMessage>();
            foreach (var member in _storage.GetChatMembers(duplicatedChat.Chat.Id, DateTime.MinValue, false))
            {
                member.IsDeleted = true;
                _storage.UpdateChatMember(member);
                var message = new DMessage
                {
                    Id = Guid.NewGuid(),
                    ChatId = duplicatedChat.Chat.Id,
                    Type = MessageType.ChatMembers,
                    CreatorId = duplicatedChat.Chat.CreatorId,
                    LocalDate = DateTime.UtcNow
                };
                var data = new DChatMembersData();
                data.Changes.Add(new DMemberChange { IsDeleted = true, PersonId = member.PersonId, IsNotifiable = false});
                message.SetMessageData(data);
                result.Add(message);
            }

            // MinValue to MaxValue with Int32.MaxValue as the count makes this load every stored
            // message of the duplicate chat.
            foreach (var message in _storage.LoadMessages(duplicatedChat.Chat.Id, DateTime.MinValue, DateTime.MaxValue, Int32.MaxValue, true))
            {
                if (message.Type == MessageType.TextMessage)
                {
                    var dto = message.Dto;
                    dto.ChatId = chatId;
                    _storage.UpdateMessage(dto);
                }
            }

            return result;
        }
    }
}
