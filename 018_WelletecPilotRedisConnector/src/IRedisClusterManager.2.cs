/*
 * Merges the events, session release, license storage and node actualizer contracts into one
 * manager type, adding only a server version setter.
 */
using System;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisClusterManager : IRedisEventsManager, ISessionReleaseCommandListener, ILicenseStorage, IRedisNodesActualizer
    {
        void SetServerVersion(Version version);
    }
}
