/*
 * Single contract joining events management, license storage and node actualization, adding only a
 * setter for the server Version.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisClusterManager : IRedisEventsManager, ILicenseStorage, IRedisNodesActualizer
    {
        void SetServerVersion(Version version);
    }
}
