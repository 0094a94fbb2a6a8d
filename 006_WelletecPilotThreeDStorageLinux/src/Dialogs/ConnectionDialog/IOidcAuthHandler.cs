/*
 * Asynchronous contract for OIDC sign-in and sign-out. IsOidcSignedIn and CurrentUserName expose
 * the resulting signed-in state.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog
{
    public interface IOidcAuthHandler
    {
        bool IsOidcSignedIn { get; }
        string CurrentUserName { get; }
        Task AuthOidcAsync(ConnectionParams connectionParams);
        Task LogoutOidcAsync();
    }
}
