/*
 * Declares reporting that a session of a given kind was invalidated.
 */
using System;

namespace Welletec.Pilot.Server.Core.gRPC.Sessions
{
    public interface ISessionInvalidationNotifier
    {
        void NotifySessionInvalidated(GrpcSessionKind sessionKind, Guid sessionId);
    }
}
