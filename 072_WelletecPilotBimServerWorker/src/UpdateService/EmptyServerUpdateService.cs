/*
 * No-op update service returned on non-Windows platforms, so callers always receive a non-null
 * updater whose calls do nothing.
 */
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.BimServer.Worker.UpdateService
{
    class EmptyServerUpdateService : IServerUpdater
    {
        public void StartUpdateServer(string updatePath, string serverTag, string environment)
        {
            //do nothing
        }

        public void Dispose()
        {            
            //do nothing
        }
    }
}
