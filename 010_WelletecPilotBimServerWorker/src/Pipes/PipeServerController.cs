/*
 * Owns one pipe server on the admin pipe name, created in Start with the current user name and a
 * command processor that receives this controller. Dispose releases the server and clears the
 * field, so a second Dispose does nothing.
 */
using System;
using System.Diagnostics;

using Welletec.Pilot.Pipes;

using BimServerProcess = Welletec.Pilot.BimServer.Process.BimServer;

namespace Welletec.Pilot.BimServer.Worker.Pipes
{
    class PipeServerController : IPipeServerController
    {
        private PipeServer _pipeServer;

        public void Start()
        {
            _pipeServer = new PipeServer(PipeName.PIPE_BIM_ADMIN_NAME, Environment.UserName);
            var server = _pipeServer;
            server.SetCommandProcessor(new PipeCommandProcessor(this));
            server.Start();
        }

        public void OnConnectionStateMessage(object sender, string message)
        {
        }

        public void Dispose()
        {
            _pipeServer?.Dispose();
            _pipeServer = null;
        }
    }
}
