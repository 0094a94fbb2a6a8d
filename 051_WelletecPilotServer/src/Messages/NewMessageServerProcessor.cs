using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Registered for every message type, so every message processed here gets stored.
    /// </summary>
    public class NewMessageServerProcessor : MessageProcessor
    {
        private readonly IMessageStorage _storage;

        public NewMessageServerProcessor(IMessageStorage storage)
        {
            _storage = storage;
            ProcessingMessageTypes = Enum.GetValues(typeof(MessageType)).Cast<MessageType>();
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes { get; }

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage m)
        {
            var message = m.Message;
            // Indexing types get a sequence number from storage: the storage's AddMessageAsync
            // writes it back onto the message so later processing and responses carry it.
            await _storage.AddMessageAsync(message);

            // Storing produces no extra response messages.
            return new List<DMessage>();
        }
    }
}
