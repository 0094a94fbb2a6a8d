using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Messages
{
    /// <summary>
    /// Runs a new message through the message processors, in the order given, and gathers the
    /// messages they produce. A processor whose types do not include the message's type produces
    /// none.
    /// </summary>
    public class DatabaseMessagesUpdater
    {
        private readonly List<IMessageProcessor> _processors;

        public DatabaseMessagesUpdater(IEnumerable<IMessageProcessor> processors)
        {
            _processors = processors.ToList();
        }

        public async Task<List<DMessage>> AddMessageAsync(NotifiableDMessage message, INChatInfo currentChat)
        {
            var result = new List<DMessage>();
            foreach (var processor in _processors)
            {
                if (!processor.ProcessingMessageTypes.Contains(message.Message.Type))
                    continue;

                var produced = await processor.ProcessAsync(message, currentChat);
                if (produced != null)
                    result.AddRange(produced);
            }
            return result;
        }
    }
}
