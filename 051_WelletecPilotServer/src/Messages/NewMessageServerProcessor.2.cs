/*
 * Stores every message it is given through the message storage and produces no follow-up messages.
 * The list of handled types is built once in the constructor from all MessageType values, so it
 * covers each value the enum defines. The empty list returned tells the caller there are no
 * further messages to process.
 */
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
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
            await _storage.AddMessageAsync(message);
            return new List<DMessage>();
        }
    }
}
