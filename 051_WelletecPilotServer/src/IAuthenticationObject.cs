/*
 * Contract for an authenticated connection, joining the sync and async authentication APIs with
 * callback-wrapper notifications and exposing the session's person, database, session id, token,
 * endpoint, login and admin rights.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    public interface IAuthenticationObject : IAuthenticationApi, IAuthenticationAsyncApi, ICallbackWrapperListener
    {
        DPerson Person { get; }
        string DatabaseName { get; }
        Guid SessionId { get; }
        string Token { get; }
        IPEndPoint EndPoint { get; }
        string UserLogin { get; }
        bool IsAdminAuthorized { get; }
        AdminAccess AdminAccess { get; }
        /// <summary>
        /// Sessions are keyed by Guid in a concurrent dictionary, so several threads can read and
        /// update them.
        /// </summary>
        ConcurrentDictionary<Guid, UserSession> UserSessions { get; }

        Task AcceptBearerAsync(string bearerToken);
    }
}
