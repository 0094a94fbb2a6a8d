/*
 * Handles text and edited-text messages by linking each attachment relation to the message's chat.
 * When third-party info is present, it also saves that info under the message id. It returns an
 * empty list, so no follow-up messages are produced.
 */
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
    class TextMessagesServerProcessor : MessageProcessor
    {
        private readonly IMessageStorage _storage;

        public TextMessagesServerProcessor(IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] {MessageType.Text, MessageType.EditTextMessage};

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message)
        {
            var data = message.Message.GetMessageData<DTextMessageData>();
            // Attachments are updated one at a time in order; an update that throws stops the
            // remaining attachments and the third-party info save.
            foreach (var relation in data.Attachments)
                await _storage.UpdateChatRelationAsync(relation, message.Message.ChatId);

            // Null, empty or whitespace-only info is not saved.
            if (!string.IsNullOrWhiteSpace(data.ThirdPartyInfo))
                await _storage.SaveThirdPartyInfoAsync(data.ThirdPartyInfo, message.Message.Id);

            return new List<DMessage>();
        }
    }
}
