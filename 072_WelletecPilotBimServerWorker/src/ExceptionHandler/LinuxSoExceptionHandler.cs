/*
 * Invokes the supplied action directly on the calling thread, with nothing wrapped around it.
 */
using System;
using Welletec.Pilot.BimServer.Process;

namespace Welletec.Pilot.BimServer.Worker.ExceptionHandler
{
    class LinuxSoExceptionHandler: ISoExceptionHandler
    {
        public void HandleSo(Action action)
        {
            action();
        }
    }
}
