using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    /// <summary>
    /// Records the attachments an edit gives a text message as relations of its chat. The edit
    /// itself is stored as a message related to the text message, which readers combine.
    /// </summary>
    internal class EditMessageLocalProcessor : MessageLocalProcessor
    {
        public EditMessageLocalProcessor(IMessageStorage storage, int personId, IRemoteNotificationListener notificationListener)
            : base(storage, personId, notificationListener)
        {
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] { MessageType.EditTextMessage };

        protected override Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage m)
        {
            var message = m.Message;
            var data = message.GetMessageData<DTextMessageData>();
            foreach (var attachment in data.Attachments ?? Enumerable.Empty<DChatRelation>())
                _storage.UpdateChatRelation(attachment, message.ChatId);

            return Task.FromResult(new List<DMessage>());
        }
    }
}
