/*
 * Stores an incoming chat-change message on the server. It reads the DChatChange payload, looks up
 * the chat by the payload's chat id and writes the payload's chat back through storage. No
 * follow-up messages are ever produced, since both paths return an empty list.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Обработка сообщений об изменении параметров чата на стороне сервера
    /// </summary>
    class ChatChangedServerProcessor : MessageProcessor
    {
        private readonly IMessageStorage _storage;

        public ChatChangedServerProcessor(IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] { MessageType.ChatChanged };

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message)
        {
            var chatChange = message.Message.GetMessageData<DChatChange>();

            var currentChat = await _storage.SelectChatAsync(chatChange.Chat.Id);
            // If storage returns a chat whose id differs from the requested one, the update is
            // skipped.
            if (currentChat != null && chatChange.Chat.Id != currentChat.Id)
            {
                return new List<DMessage>();
            }

            await _storage.UpdateChatAsync(chatChange.Chat);

            return new List<DMessage>();
        }
    }
}
