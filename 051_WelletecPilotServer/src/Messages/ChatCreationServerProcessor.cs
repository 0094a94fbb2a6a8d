/*
 * Persists a newly created chat and, when needed, records the message's creator as its first admin
 * member. The chat is written through storage with LastMessageId cleared. The creator is added
 * only when no chat was stored before, or when a personal chat arrives with a different creator
 * than the stored one. No follow-up messages are produced.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Обработка сообщений о создании чата на стороне сервера
    /// </summary>
    class ChatCreationServerProcessor : MessageProcessor
    {
        private readonly IMessageStorage _storage;

        public ChatCreationServerProcessor(IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes =>
            new[] { MessageType.ChatCreation };

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message)
        {
            var chat = message.Message.GetMessageData<DChat>();

            var currentChat = await _storage.SelectChatAsync(chat.Id);

            // Cleared before saving, so a created chat starts without a last-message link even if
            // the payload carried one.
            chat.LastMessageId = null;

            await _storage.UpdateChatAsync(chat);

            if (!ReferenceEquals(chat, currentChat) &&
                (currentChat == null || chat.Type == ChatKind.Personal && chat.CreatorId != currentChat.CreatorId))
            {
                var chatMember = new DChatMember
                {
                    ChatId = chat.Id,
                    PersonId = message.Message.CreatorId,
                    IsAdmin = true,
                    IsNotifiable = true
                };

                await _storage.UpdateChatMemberAsync(chatMember);
            }
            return new List<DMessage>();
        }
    }
}
