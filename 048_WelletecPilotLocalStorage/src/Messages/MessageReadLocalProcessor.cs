using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage.Messages
{
    /// <summary>
    /// Applies read receipts (single message or whole range) to the local unread counters. It never
    /// produces follow-up messages, so it always returns an empty list.
    /// </summary>
    internal class MessageReadLocalProcessor : MessageLocalProcessor
    {
        private readonly string _login;

        public MessageReadLocalProcessor(IMessageStorage storage, int personId, string login, IRemoteNotificationListener notificationListener)
            : base(storage, personId, notificationListener)
        {
            _login = login;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes
        {
            get { return new[] { MessageType.MessageRead, MessageType.MessageDropUnreadCounter }; }
        }

        protected override Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message)
        {
            // Only read receipts created by the current person change the local counters; receipts
            // from other members are ignored here.
            if (_personId.Equals(message.Message.CreatorId))
            {
                // A null server date means the receipt has not yet come back from the server, so
                // the counter is changed only once, on the local pass.
                if (message.Message.ServerDate == null)
                {
                    MakeNotification(message, NotificationChangeKind.MarkedAsRead);
                    if (message.Message.Type == MessageType.MessageRead)
                    {
                        // A single read lowers the unread count by one and also clears a mention
                        // when the read text message mentioned this login.
                        _storage.DecrementUnreadCountAndUpdate(message.Message, IsMentionRead(message.Message));
                    }
                    else if (message.Message.Type == MessageType.MessageDropUnreadCounter)
                    {
                        // A range read drops the unread count instead of decrementing it.
                        _storage.DropUnreadCountAndUpdate(message.Message);
                    }
                }
            }

            return Task.FromResult(new List<DMessage>());
        }

        /// <summary>
        /// False when the receipt has no related message or that message is not in the local cache.
        /// </summary>
        private bool IsMentionRead(DMessage readMessage)
        {
            if (readMessage.RelatedMessageId == null)
                return false;

            var textMessage = _storage.SelectMessage(readMessage.RelatedMessageId.Value);
            if (textMessage == null)
                return false;

            // Edits are passed in so that a mention added or removed by an edit is taken into
            // account.
            return MessageMentions.IsPersonMentioned(textMessage, _storage.LoadRelatedMessages(textMessage.Id, MessageType.EditTextMessage), _login);
        }
    }
}
