/*
 * Creates a new ServerUpdater from the updater library on every call.
 */
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.Updater;

namespace Welletec.Pilot.BimServer.Worker.UpdateService
{
    class ServerUpdateServiceFactory
    {
        public static IServerUpdater GetServerUpdater()
        {
            return new ServerUpdater();
        }
    }
}
