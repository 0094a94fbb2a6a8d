using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    /// <summary>
    /// Records the attachments of a text message as relations of its chat. Another person's
    /// message delivered by the server raises the chat's unread count (and its unread mentions when
    /// it mentions this person) and is notified.
    /// </summary>
    internal class TextMessageLocalProcessor : MessageLocalProcessor
    {
        private readonly string _login;

        public TextMessageLocalProcessor(IMessageStorage storage, int personId, string login, IRemoteNotificationListener notificationListener)
            : base(storage, personId, notificationListener)
        {
            _login = login;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] { MessageType.TextMessage };

        protected override Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage m)
        {
            var message = m.Message;
            var data = message.GetMessageData<DTextMessageData>();
            foreach (var attachment in data.Attachments ?? Enumerable.Empty<DChatRelation>())
                _storage.UpdateChatRelation(attachment, message.ChatId);

            if (message.CreatorId != _personId && message.ServerDate != null)
            {
                _storage.IncrementUnreadCountAndUpdate(message, data.IsPersonMentioned(_login));
                var isPersonal = GetChatInfo(message).Chat?.Type == ChatKind.Personal;
                MakeNotification(m, isPersonal ? NotificationChangeKind.PrivateMessage : NotificationChangeKind.Message);
            }

            return Task.FromResult(new List<DMessage>());
        }
    }
}
