/*
 * Picks the exception handler for the current platform: the Windows handler when
 * EnvironmentDetector reports Windows, the Linux one otherwise.
 */
using Welletec.Pilot.BimServer.Process;
using Welletec.Pilot.BimServer.Process.Environments;

namespace Welletec.Pilot.BimServer.Worker.ExceptionHandler
{
    class SoExceptionFactory
    {
        public static ISoExceptionHandler GetServerUpdater()
        {
            if (EnvironmentDetector.IsWindows)
                return new SoExceptionHandler();
            else
                return new LinuxSoExceptionHandler();
        }
    }
}
