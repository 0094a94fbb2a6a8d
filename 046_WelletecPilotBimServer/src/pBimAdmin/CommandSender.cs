using System.IO.Pipes;
using Welletec.Pilot.BimServer.Worker.Pipe;

namespace Welletec.Pilot.BimServer.pBimAdmin
{
    class CommandSender
    {
        /// <summary>
        /// Timeout is in milliseconds, the same unit as the pipe Connect call.
        /// </summary>
        public void SendToServer(PipeCommand command, int timeOut = 1000)
        {
        }
    }
}
