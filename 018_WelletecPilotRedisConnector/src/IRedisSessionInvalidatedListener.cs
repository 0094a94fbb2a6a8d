using System;
using Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Told when another node has invalidated a client or admin session, so cached state for that
    /// session can be dropped here too.
    /// </summary>
    public interface IRedisSessionInvalidatedListener
    {
        void OnSessionInvalidated(GrpcSessionKind sessionKind, Guid sessionId);
    }
}
