/*
 * Delegates updates to the updater the factory creates: each StartUpdateServer call gets a new
 * updater, stores it and passes the arguments through. Dispose disposes the last stored updater
 * and does nothing if none was started.
 */
using System;

using log4net;

using Welletec.Pilot.BimServer.Process.Environments;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.BimServer.Worker.UpdateService
{
    /// <summary>
    /// Service to handle updates from the bim service
    /// </summary>
    class WindowsServerUpdateService : IServerUpdater, IDisposable
    {
        private IServerUpdater _updater;

        public void StartUpdateServer(string updatePath, string serverTag, string environment)
        {
            _updater = ServerUpdateServiceFactory.GetServerUpdater();

            _updater.StartUpdateServer(updatePath, serverTag, environment);
        }

        public void Dispose()
        {
            _updater?.Dispose();
        }
    }
}
