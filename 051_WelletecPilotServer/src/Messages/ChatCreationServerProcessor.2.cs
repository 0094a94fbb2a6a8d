/*
 * Handles Chat messages. It reads the stored copy of the chat, saves the incoming chat with
 * LastMessageId cleared, and then adds the message's creator as an admin, notifiable member. That
 * member is added when the chat is new or is a personal chat whose creator changed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Messages
{
    internal class ChatCreationServerProcessor : MessageProcessor
    {
        private readonly IMessageStorage _storage;

        public ChatCreationServerProcessor(IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] { MessageType.Chat };

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message)
        {
            var chat = message.Message.GetMessageData<DChat>();
            // The stored chat must be read before the update below; otherwise the comparison would
            // see the version just written.
            var currentChat = await _storage.SelectChatAsync(chat.Id);
            chat.LastMessageId = null;
            await _storage.UpdateChatAsync(chat);

            if (chat != currentChat && (currentChat == null || (chat.Type == ChatKind.personal && chat.CreatorId != currentChat.CreatorId)))
            {
                var member = new DChatMember { ChatId = chat.Id, PersonId = message.Message.CreatorId, IsAdmin = true, IsNotifiable = true };
                await _storage.UpdateChatMemberAsync(member);
            }

            return new List<DMessage>();
        }
    }
}
