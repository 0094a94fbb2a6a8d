/*
 * Chooses the updater at runtime: a pipe-based service on Windows, the no-op service elsewhere.
 * Each call returns a new instance.
 */
using Welletec.Pilot.Updater.Interface;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimServer.Worker.UpdateService
{
    class ServerUpdateServiceFactory
    {
        public static IServerUpdater GetServerUpdater()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new WindowsServerUpdateService();
            }

            return new EmptyServerUpdateService();
        } 
    }
}
