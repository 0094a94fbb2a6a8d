using Welletec.Pilot.BimServer.Worker.Pipe;
using System;
using System.IO.Pipes;


namespace Welletec.Pilot.BimServer.pBimAdmin
{
    /// <summary>
    /// Owns command registration and dispatch; InvokeCommand reports whether the arguments were
    /// handled.
    /// </summary>
    class CommandsController : IDisposable
    {
        public void RegisterCommands()
        {
        }

        public bool InvokeCommand(string[] args)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }
}
