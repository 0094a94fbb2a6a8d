/*
 * Declares counting active sessions, using a UTC instant as the aliveness cutoff, with optional
 * cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.gRPC.Sessions.Client
{
    public interface IActiveSessionCounter
    {
        Task<int> CountActiveAsync(DateTime aliveSinceUtc, CancellationToken cancellationToken = default);
    }
}
