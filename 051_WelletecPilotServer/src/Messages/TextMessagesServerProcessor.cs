/*
 * Handles text messages and text edits after they are stored. For each attachment relation it
 * updates the chat relation in storage, and it saves any non-blank third-party info under the
 * message id; it produces no response messages.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Messages
{
    class TextMessagesServerProcessor : MessageProcessor
    {
        private readonly IMessageStorage _storage;
        public TextMessagesServerProcessor(IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] { MessageType.TextMessage, MessageType.EditTextMessage };

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message)
        {
            DTextMessageData data = message.Message.GetMessageData<DTextMessageData>();

            foreach (DChatRelation attachment in data.Attachments)
            {
                await _storage.UpdateChatRelationAsync(attachment, message.Message.ChatId);
            }
            if (!string.IsNullOrWhiteSpace(data.ThirdPartyInfo)) await _storage.SaveThirdPartyInfoAsync(data.ThirdPartyInfo, message.Message.Id); 

            return new List<DMessage>();
        }
    }
}
