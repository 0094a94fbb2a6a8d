/*
 * Server contract: Start listens, Stop closes, and incoming commands arrive through the event.
 */
using System;

namespace Welletec.Pilot.Pipes
{
    public interface IPipeServer
    {
        event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;
        void Start();
        void Stop();
    }
}
