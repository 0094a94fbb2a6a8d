/*
 * Registry of IRedisConnectionListener instances for connection lost and restored callbacks;
 * unlike the managers' Subscribe methods, removal is an explicit Unsubscribe call rather than
 * disposing a returned IDisposable.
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
    public interface IRedisConnectionStateProvider
    {
        void Subscribe(IRedisConnectionListener listener);
        void Unsubscribe(IRedisConnectionListener listener);
    }
}
