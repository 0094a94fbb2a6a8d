/*
 * Declares persistence for client session records, matching the admin session store but adding
 * MarkForReapingAsync. Sessions are created from a record and then addressed by id; every call is
 * asynchronous and takes an optional cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.gRPC.Sessions.Client
{
    public interface ISessionStore
    {
        Task CreateAsync(SessionRecord session, CancellationToken cancellationToken = default);

        Task<SessionRecord> GetAsync(Guid sessionId, CancellationToken cancellationToken = default);

        Task<bool> IsActiveAsync(Guid sessionId, CancellationToken cancellationToken = default);

        Task<bool> TouchAsync(Guid sessionId, DateTime utcNow, CancellationToken cancellationToken = default);

        Task MarkForReapingAsync(Guid sessionId, CancellationToken cancellationToken = default);

        Task CloseAsync(Guid sessionId, CancellationToken cancellationToken = default);
    }
}
