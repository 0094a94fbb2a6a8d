/*
 * Implements the updater and disposal interfaces with methods that do nothing, giving an updater
 * that performs no update.
 */
using System;

using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.BimServer.Worker.UpdateService
{
    class EmptyServerUpdateService : IServerUpdater, IDisposable
    {
        public void StartUpdateServer(string updatePath, string serverTag, string environment)
        {
            return;
        }

        public void Dispose()
        {
            return;
        }
    }
}
