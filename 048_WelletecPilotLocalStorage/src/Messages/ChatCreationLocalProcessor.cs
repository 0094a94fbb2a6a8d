/*
 * Records a newly created chat locally when a ChatCreation message arrives. The DChat payload
 * becomes a fresh chat info with zero unread messages and the creation message as its last
 * message. The creator is then given a membership row as admin if they do not have one. The
 * notification listener is handed to the base class, and no follow-up messages are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    internal class ChatCreationLocalProcessor : MessageLocalProcessor
    {
        public ChatCreationLocalProcessor(
            IMessageStorage storage, 
            int personId, 
            IRemoteNotificationListener notificationListener)
            : base(storage, personId, notificationListener)
        {
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[]
        {
            MessageType.ChatCreation
        };

        protected override Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage m)
        {
            var message = m.Message;
            var chat = message.GetMessageData<DChat>();
            var chatInfo = new DChatInfo { Chat = chat, LastMessage = message, UnreadMessagesNumber = 0 };
            _storage.UpdateChatInfo(chatInfo, false);
            var members = _storage.GetChatMembers(chat.Id, DateTime.MinValue, true);
            // All returns true on an empty list, so the creator is added when no members are
            // stored yet. A creator who already has a row keeps it unchanged, so replaying the
            // message does not overwrite their flags.
            if (members.All(x => x.PersonId != message.CreatorId))
            {
                var dChatMember = new DChatMember
                {
                    ChatId = chat.Id,
                    PersonId = message.CreatorId,
                    IsAdmin = true,
                    IsNotifiable = true
                };
                _storage.UpdateChatMember(dChatMember);
            }
            return Task.FromResult(new List<DMessage>());
        }
    }
}
