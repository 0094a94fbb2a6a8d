/*
 * Contract for a disposable pipe server that starts asynchronously and receives connection-state
 * messages through an event-handler-shaped callback.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public interface IPipeServer : IDisposable
    {
        Task Start();
        void OnConnectionStateMessage(object sender, string message);
    }
}
