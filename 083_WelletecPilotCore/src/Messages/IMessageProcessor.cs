/*
 * A message processor declares the message types it handles and turns one notifiable message, with
 * the current chat's info, into a list of messages.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Messages
{
    public interface IMessageProcessor
    {
        IEnumerable<MessageType> ProcessingMessageTypes { get; }
        Task<List<DMessage>> ProcessAsync(NotifiableDMessage message, INChatInfo currentChat);
    }
}
