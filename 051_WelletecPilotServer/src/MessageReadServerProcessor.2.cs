/*
 * Handles read-receipt messages by marking one message, or every message in a chat, as read for
 * the message's creator through the injected storage. For a mark-all request, the cutoff date is
 * the related message's server date when a related id is given, otherwise the current UTC time.
 * Both paths return an empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal class MessageReadServerProcessor : MessageProcessor
    {
        private readonly Core.IMessageStorage _storage;

        public MessageReadServerProcessor(Core.IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[]
        {
            MessageType.SetRead,
            MessageType.SetAllRead,
        };

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message)
        {
            if (message.Message.Type == MessageType.SetAllRead)
            {
                DateTime date;
                // The related message's stored server date becomes the cutoff, so the read mark
                // stops at that message.
                if (message.Message.RelatedMessageId != null)
                {
                    var readMessage =
                        await _storage.LoadMessageAsync(message.Message.RelatedMessageId.Value);
                    date = readMessage.ServerDate!.Value;
                }
                else
                {
                    date = DateTime.UtcNow;
                }
                await _storage.MarkAllAsReadAsync(message.Message.ChatId, message.Message.CreatorId, date);
                return new List<DMessage>();
            }


            // A single SetRead names its target only through RelatedMessageId, so a missing id
            // throws instead of marking nothing.
            if (message.Message.RelatedMessageId == null)
                throw new PilotServerException("Read message must have a RelatedMessageId value");

            await _storage.SetMessagePersonReadAsync(message.Message.RelatedMessageId.Value, message.Message.CreatorId);

            return new List<DMessage>();
        }

    }
}
