/*
 * Handles ChatChanged messages by reading the DChatChange payload and writing its chat to storage
 * through UpdateChatAsync; it never produces follow-up messages, so the returned list is always
 * empty.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Messages
{
    internal class ChatChangedServerProcessor : MessageProcessor
    {
        private readonly IMessageStorage _storage;

        public ChatChangedServerProcessor(IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] { MessageType.ChatChanged };

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message)
        {
            // The Id of the chat carried by the change selects both the stored chat that is looked
            // up and the row that is written.
            var chatChange = message.Message.GetMessageData<DChatChange>();

            if (await _storage.SelectChatAsync(chatChange.Chat.Id) is DChat d && chatChange.Chat.Id != d.Id)
                return new List<DMessage>();

            await _storage.UpdateChatAsync(chatChange.Chat);

            return new List<DMessage>();
        }
    }
}
