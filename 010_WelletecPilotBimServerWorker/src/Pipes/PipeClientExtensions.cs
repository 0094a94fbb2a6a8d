/*
 * Starts a pipe client while swallowing a TimeoutException, so a start that times out leaves the
 * caller running; other exceptions still propagate.
 */
using System;
using Welletec.Pilot.Pipes;

namespace Welletec.Pilot.BimServer.Worker.Pipes
{
    public static class PipeClientExtensions
    {
        public static void TryToStart(this PipeClient client, int timeout = 5000)
        {
            try
            {
                client.Start();
            }
            catch (TimeoutException)
            {
            }
        }
    }
}
