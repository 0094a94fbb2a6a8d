/*
 * Declares persistence for admin session records: create one from a record, then fetch, check,
 * touch with a UTC time and close it by session id, with TouchAsync returning a bool; every call
 * accepts a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.gRPC.Sessions.Admin
{
    public interface IAdminSessionStore
    {
        Task CreateAsync(AdminSessionRecord session, CancellationToken cancellationToken = default);

        Task<AdminSessionRecord> GetAsync(Guid sessionId, CancellationToken cancellationToken = default);

        Task<bool> IsActiveAsync(Guid sessionId, CancellationToken cancellationToken = default);

        Task<bool> TouchAsync(Guid sessionId, DateTime utcNow, CancellationToken cancellationToken = default);

        Task CloseAsync(Guid sessionId, CancellationToken cancellationToken = default);
    }
}
