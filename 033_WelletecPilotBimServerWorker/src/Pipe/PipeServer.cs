/*
 * Implements IPipeServer: Start returns an already-completed task, so awaiting it finishes at
 * once, and the callback and Dispose have no effect.
 */
using System.Threading.Tasks;
using Welletec.Pilot.BimServer.Process;

namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    internal class PipeServer : IPipeServer
    {
        public Task Start()
        {
            return Task.CompletedTask;
        }

        public void OnConnectionStateMessage(object sender, string message)
        {
            
        }

        public void Dispose()
        {
        }
    }
}
