/*
 * Every call builds a new EmptyServerUpdateService, so callers receive an updater whose methods
 * have no effect.
 */
using Welletec.Pilot.Updater.Interface;
using log4net;

namespace Welletec.Pilot.BimServer.Worker.UpdateService
{
    internal class ServerUpdateServiceFactory
    {
        public static IServerUpdater GetServerUpdater()
        {
          return new EmptyServerUpdateService();
        }
    }
}
