/*
 * Implements IServerUpdater with the same empty StartUpdateServer and Dispose bodies as
 * EmptyServerUpdateService, so either type gives identical behavior.
 */
using Welletec.Pilot.BimServer.Process;
using Welletec.Pilot.Updater.Interface;
using log4net;
using ILogger = Welletec.Pilot.BimServer.Process.ILogger;

namespace Welletec.Pilot.BimServer.Worker.UpdateService
{
    internal class WindowsServerUpdateService : IServerUpdater
    {
        public void StartUpdateServer(string updatePath, string serverTag, string environment)
        {
            
        }

        public void Dispose()
        {
        }
    }
}
