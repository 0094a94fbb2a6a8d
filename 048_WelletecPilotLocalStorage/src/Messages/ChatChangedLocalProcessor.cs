/*
 * Applies a ChatChanged message to local storage. The chat in the DChatChange payload replaces the
 * Chat of the info that GetChatInfo resolves for the message, and that info is written back. No
 * follow-up messages are produced, so every path returns an empty list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    internal class ChatChangedLocalProcessor : MessageLocalProcessor
    {
        public ChatChangedLocalProcessor(
            IMessageStorage storage,
            int personId)
            : base(storage, personId)
        {
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[]
        {
            MessageType.ChatChanged
        };

        protected override Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage m)
        {
            var message = m.Message;
            var data = message.GetMessageData<DChatChange>();
            var chat = GetChatInfo(message);
            // A payload that names a different chat from the one resolved from the message is
            // ignored, so it cannot overwrite the wrong record.
            if (data.Chat.Id != chat.Chat.Id)
                return Task.FromResult(new List<DMessage>());

            var info = chat;
            info.Chat = data.Chat;
            _storage.UpdateChatInfo(info, false);
            return Task.FromResult(new List<DMessage>());
        }
    }
}
