/*
 * Starts a pipe client with a default timeout of 5000. Any start failure becomes a plain Exception
 * saying the updater service is not running, with the inner message appended.
 */
using Welletec.Pilot.Pipes;
using System;

namespace Welletec.Pilot.BimServer.Worker.Pipes
{
    public static class PipeClientExtensions
    { 
        public static void TryToStart(this PipeClient client, int timeout = 5000)
        {
            try
            {
                client.Start(timeout);
            }
            catch (Exception e)
            {
                throw new Exception("Pilot Updater service is not running" + e.Message);
            }
        }
    }
}
