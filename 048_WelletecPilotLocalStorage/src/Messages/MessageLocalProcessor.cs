using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    /// <summary>
    /// Base of the client-side message processors. Each processor names the message types it
    /// handles and applies a message to the local message storage; a message of any other type is
    /// left alone and yields no messages.
    /// </summary>
    internal abstract class MessageLocalProcessor : IMessageProcessor
    {
        protected readonly IMessageStorage _storage;
        protected readonly int _personId;
        private readonly IRemoteNotificationListener _notificationListener;
        private INChatInfo _currentChat;

        protected MessageLocalProcessor(IMessageStorage storage, int personId, IRemoteNotificationListener notificationListener = null)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _personId = personId;
            _notificationListener = notificationListener;
        }

        public abstract IEnumerable<MessageType> ProcessingMessageTypes { get; }

        public Task<List<DMessage>> ProcessAsync(NotifiableDMessage message, INChatInfo currentChat)
        {
            if (!ProcessingMessageTypes.Contains(message.Message.Type))
                return Task.FromResult(new List<DMessage>());

            _currentChat = currentChat;
            return ProcessInternalAsync(message);
        }

        protected abstract Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message);

        /// <summary>
        /// The message's chat as stored now (an earlier processor may have changed it for this same
        /// message); the chat the caller knew when none is stored; an empty chat with the message's
        /// chat id when neither is known.
        /// </summary>
        protected DChatInfo GetChatInfo(DMessage message)
        {
            var chat = _storage.LoadChat(message.ChatId);
            if (chat == null && _currentChat != null && _currentChat.Chat?.Id == message.ChatId)
                chat = _currentChat;

            return chat?.Dto ?? new DChatInfo { Chat = new DChat { Id = message.ChatId } };
        }

        /// <summary>
        /// True when the message is later than the chat's last message (or the chat has none).
        /// </summary>
        protected bool IsNewMessage(DMessage message)
        {
            var last = GetChatInfo(message).LastMessage;
            if (last == null)
                return true;

            return GetDate(message) >= GetDate(last);
        }

        /// <summary>
        /// Tells the notification listener about the message. A message the server marked as not
        /// notifiable is skipped unless onlyNotifiable is false.
        /// </summary>
        protected void MakeNotification(NotifiableDMessage notifiableMessage, NotificationChangeKind kind, string title = null, bool onlyNotifiable = true)
        {
            if (_notificationListener == null)
                return;
            if (onlyNotifiable && !notifiableMessage.IsNotifiable)
                return;

            var message = notifiableMessage.Message;
            var notification = new DNotification
            {
                Id = Guid.NewGuid(),
                ObjectId = message.ChatId,
                Title = title ?? GetChatInfo(message).Chat?.Name,
                InitiatedByPersonId = message.CreatorId,
                DateTime = GetDate(message),
                ChangeKind = kind,
                SourceKind = NotificationSourceKind.Message
            };
            _notificationListener.UpdateNotifications(new INNotification[] { notification });
        }

        private static DateTime GetDate(DMessage message)
        {
            return message.ServerDate ?? message.LocalDate;
        }
    }
}
