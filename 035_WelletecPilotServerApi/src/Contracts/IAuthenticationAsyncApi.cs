using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Asynchronous form of IAuthenticationApi, plus sign-in through an OpenID Connect provider
    /// (prepare, process the provider's answer, refresh, log out).
    /// </summary>
    public interface IAuthenticationAsyncApi
    {
        Task<DAcceptTokenResult> AcceptTokenAsync(byte[] clientToken);

        Task LoginAsync(string databaseName, string login, string protectedPassword, int licenseType);

        Task LoginWithIdentityAsync(string databaseName, string login, string protectedPassword, int licenseType, SelfIdentity selfIdentity);

        /// <summary>
        /// Without a licence type the server picks one for the person and reports it in the
        /// returned session info.
        /// </summary>
        Task<SessionInfo> LoginWithIdentityAsync(string databaseName, string login, string protectedPassword, SelfIdentity selfIdentity);

        Task LoginServerAdministratorAsync(string login, string protectedPassword);

        Task<byte[]> GetLicenseInformationAsync();

        Task<LicenseExternalData> GetConsumedLicenseInformationAsync();

        Task ConsumeLicenseAsync(int licenseType);

        Task ReleaseLicenseAsync(int licenseType);

        Task<DDatabaseInfo> GetDatabaseInfoAsync(string databaseName, string login, string protectedPassword);

        /// <summary>
        /// Returns the provider URL the client opens to sign in; its answer goes to
        /// ProcessOidcLoginAsync.
        /// </summary>
        Task<string> PrepareOidcLoginAsync(string redirectUrl);

        Task<string> PrepareOidcLogoutAsync(string identityToken);

        Task<DOidcLoginResult> ProcessOidcLoginAsync(string data);

        Task<DOidcRefreshTokenResult> RefreshTokenAsync(string refreshToken);

        Task<string> GetOidcAuthorityAsync();
    }
}
