/*
 * Declares reads of client session records: active sessions overall or limited to the given ids,
 * and all sessions, each returned as a read-only list and cancellable.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.gRPC.Sessions.Client
{
    public interface IClientSessionReader
    {
        Task<IReadOnlyList<SessionRecord>> GetActiveSessionsAsync(CancellationToken cancellationToken = default);

        Task<IReadOnlyList<SessionRecord>> GetActiveSessionsAsync(IReadOnlyCollection<Guid> sessionIds, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<SessionRecord>> GetAllSessionsAsync(CancellationToken cancellationToken = default);
    }
}
