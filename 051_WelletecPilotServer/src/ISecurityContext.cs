/*
 * Declares a disposable security context with an acceptance flag, impersonation of a user, and
 * asynchronous bearer-token acceptance given an admin manager.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface ISecurityContext : System.IDisposable
    {
        /// <summary>
        /// Признак "авторизации"
        /// </summary>
        bool IsAccepted { get; }

        void Impersonate(IAuthUser user);

        Task AcceptBearerAsync(string bearerToken, IServerAdminManager manager);
    }
}
