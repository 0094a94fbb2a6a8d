/*
 * Two parameterless callbacks, one for losing and one for regaining the Redis connection;
 * listeners register through IRedisConnectionStateProvider.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Licenses;
using Welletec.Pilot.Server.Core.gRPC.Sessions;
using Welletec.Pilot.Transport;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisConnectionListener
    {
        void OnConnectionLost();
        void OnConnectionRestored();
    }
}
