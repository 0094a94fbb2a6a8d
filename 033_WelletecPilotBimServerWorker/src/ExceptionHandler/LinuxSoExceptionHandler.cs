/*
 * Implements ISoExceptionHandler; HandleSo has an empty body, so the passed action is never
 * invoked.
 */
using System;
using Welletec.Pilot.BimServer.Process;
using Welletec.Pilot.BimServer.Worker.Pipe;
using log4net;

namespace Welletec.Pilot.BimServer.Worker.ExceptionHandler
{
    internal class LinuxSoExceptionHandler : ISoExceptionHandler
    {
        public void HandleSo(Action action)
        {
           
        }
    }
}
