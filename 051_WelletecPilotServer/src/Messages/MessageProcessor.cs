using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using DMessage = Welletec.Pilot.DataClasses.DMessage;
using INChatInfo = Welletec.Pilot.DataClasses.INChatInfo;
using NotifiableDMessage = Welletec.Pilot.DataClasses.NotifiableDMessage;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Base of the server-side message processors. Each processor names the message types it
    /// handles; a message of any other type is left alone and yields no messages.
    /// </summary>
    public abstract class MessageProcessor : IMessageProcessor
    {
        public abstract IEnumerable<MessageType> ProcessingMessageTypes { get; }

        public Task<List<DMessage>> ProcessAsync(NotifiableDMessage message, INChatInfo currentChat)
        {
            if (!ProcessingMessageTypes.Contains(message.Message.Type))
                return Task.FromResult(new List<DMessage>());

            // The server processors read the chat from their own storage, so the chat known to
            // the caller is not passed on.
            return ProcessInternalAsync(message);
        }

        protected abstract Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message);
    }
}
