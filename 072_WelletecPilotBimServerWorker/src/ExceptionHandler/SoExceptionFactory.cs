/*
 * Picks the ISoExceptionHandler for the running OS: SoExceptionHandler on Windows and
 * LinuxSoExceptionHandler everywhere else, as a new instance on each call.
 */
using System.Runtime.InteropServices;
using Welletec.Pilot.BimServer.Process;

namespace Welletec.Pilot.BimServer.Worker.ExceptionHandler
{
    class SoExceptionFactory
    {
        public static ISoExceptionHandler GetServerUpdater()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? new Worker.SoExceptionHandler()
                : new LinuxSoExceptionHandler();
        }
    }
}
