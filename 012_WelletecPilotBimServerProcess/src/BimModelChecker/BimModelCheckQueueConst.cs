/*
 * Holds one shared default thread count, set to 1; the field is static and not readonly, so any
 * code can reassign it for the whole process.
 */
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimServer.Process.CollisionDetector;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.SolidStorage;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimUtils.CollisionDetector;
using System.Collections.Concurrent;

namespace Welletec.Pilot.BimServer.Process.BimModelChecker
{
    public class BimModelCheckQueueConst
    {
        public static int DefaultThreadCount = 1;
    }
}
