using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Messages;

namespace Welletec.Pilot.Server
{
    internal class MessageReadServerProcessor: MessageProcessor
    {
        private readonly IMessageStorage _storage;

        public MessageReadServerProcessor(IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] { MessageType.MessageRead, MessageType.MessageDropUnreadCounter };

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message)
        {
            if (message.Message.Type == MessageType.MessageDropUnreadCounter)
            {
                // With no related message the cutoff is the current UTC time; otherwise it is that
                // message's server time, and .Value throws if that time is null.
                var readTillDate = message.Message.RelatedMessageId == null
                    ? DateTime.UtcNow
                    : (await _storage.LoadMessageAsync(message.Message.RelatedMessageId.Value)).ServerDate.Value;
                // The receipt's creator is recorded as the reader.
                await _storage.MarkAllAsReadAsync(message.Message.ChatId, message.Message.CreatorId, readTillDate);
                return new List<DMessage>();
            }

            // A single-message receipt has nothing to mark without a related id, so it is
            // rejected.
            if (message.Message.RelatedMessageId == null)
                throw new PilotServerException("Read message must have a RelatedMessageId value");

            await _storage.SetMessagePersonReadAsync(message.Message.RelatedMessageId.Value, message.Message.CreatorId);

            return new List<DMessage>();
        }
    }
}
