/*
 * IServerUpdater whose StartUpdateServer and Dispose have empty bodies; ServerUpdateServiceFactory
 * returns this type.
 */
using Welletec.Pilot.Updater.Interface;
using log4net;

namespace Welletec.Pilot.BimServer.Worker.UpdateService
{
    internal class EmptyServerUpdateService : IServerUpdater
    {
        public void StartUpdateServer(string updatePath, string serverTag, string environment)
        {
            
        }

        public void Dispose()
        {
        }
    }
}
