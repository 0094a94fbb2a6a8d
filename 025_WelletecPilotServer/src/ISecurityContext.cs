/*
 * Disposable authentication context that accepts a bearer token using the admin manager, reports
 * acceptance, and impersonates users.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface ISecurityContext : IDisposable
    {
        bool IsAccepted { get; }
        void Impersonate(IAuthUser user);
        Task AcceptBearerAsync(string bearerToken, IServerAdminManager manager);
    }
}
