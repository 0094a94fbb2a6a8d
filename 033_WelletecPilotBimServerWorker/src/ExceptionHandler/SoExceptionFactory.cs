/*
 * GetServerUpdater builds a new LinuxSoExceptionHandler on each call; SoExceptionHandler gets its
 * handler here.
 */
using Welletec.Pilot.BimServer.Process;

namespace Welletec.Pilot.BimServer.Worker.ExceptionHandler
{
    internal class SoExceptionFactory
    {
        public static ISoExceptionHandler GetServerUpdater()
        {
            return new LinuxSoExceptionHandler();
        }
    }
}
