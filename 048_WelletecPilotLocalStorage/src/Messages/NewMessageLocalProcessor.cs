/*
 * Applies a newly arrived message locally, for every MessageType value. It stores the message,
 * adds it to the local search index, and makes it the chat's last message when it qualifies and is
 * new. It then records its server date as the last message date. It completes synchronously and
 * always returns an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
namespace Welletec.Pilot.LocalStorage.Messages
{
    internal class NewMessageLocalProcessor : MessageLocalProcessor
    {
        private ILocalSearchIndexUpdater _searchUpdater;

        public NewMessageLocalProcessor(IMessageStorage storage, int personId, ILocalSearchIndexUpdater searchUpdater)
            : base(storage, personId)
        {
            _searchUpdater = searchUpdater;
            // Every value of MessageType is listed, so this processor handles all message types.
            ProcessingMessageTypes = System.Enum.GetValues(typeof(MessageType)).Cast<MessageType>();
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes { get; }

        protected override Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage m)
        {
            var message = m.Message;
            // The chat is looked up before the message is stored, and that same chat object is the
            // one updated below.
            var chat = GetChatInfo(message);


            _storage.AddMessage(message);
            _searchUpdater.Update(new List<DMessage>(){message});

            if (message.ShouldGoToChatLastMessage())
            {
                if (IsNewMessage(message))
                {
                    chat.Chat.LastMessageId = message.Id;
                    chat.LastMessage = message;
                    _storage.UpdateChatInfo(chat, false);
                }
            }
            // Messages without a server date leave the stored last message date unchanged.
            if (message.ServerDate != null) _storage.SetLastMessageDate(message.ServerDate.Value);
            return Task.FromResult(new List<DMessage>());
        }
    }
}
