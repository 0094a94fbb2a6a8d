/*
 * Wraps another IAuthenticationObject and forwards most calls to it, adding logging and exception
 * translation on the way back. Offline exceptions pass through unchanged. Access-denied exceptions
 * are logged and replaced by their inner exception when one exists. License exceptions are logged
 * and converted with ToServerLicenseException. Any other exception is logged and replaced by a
 * PilotServerException that carries only the original message. The async members share this chain
 * through SafeCallAsync and SafeCallReturnAsync, while the sync members repeat it inline with
 * small differences.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using log4net;
using Npgsql;
using DDatabaseInfo = Welletec.Pilot.DataClasses.DDatabaseInfo;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Callers see the same contract as the wrapped object. Only the exception types that reach
    /// them and the log entries differ.
    /// </summary>
    class AuthenticationApiLogger : IAuthenticationObject
    {
        /// <summary>
        /// The wrapped implementation. All real work, and all state such as session, person and
        /// token, lives here.
        /// </summary>
        private readonly IAuthenticationObject _authApi;
        private readonly ILog _logger;

        public AuthenticationApiLogger(IAuthenticationObject authApi, ILog logger)
        {
            _authApi = authApi;
            _logger = logger;
        }

        /// <summary>
        /// These properties read through to the inner object on every access, with no caching and
        /// no exception handling.
        /// </summary>
        public DPerson Person => _authApi.Person;
        public string DatabaseName => _authApi.DatabaseName;
        public Guid SessionId => _authApi.SessionId;
        public string Token => _authApi.Token;

        /// <summary>
        /// Only the offline exception gets special treatment here. Access-denied, license and
        /// unauthorized exceptions fall into the general branch and reach the caller as
        /// PilotServerException.
        /// </summary>
        public DAcceptTokenResult AcceptToken(byte[] clientToken)
        {
            try
            {
                return _authApi.AcceptToken(clientToken);
            }
            catch (PilotServerOfflineException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // The current method object is passed as the log message, and the exception is
                // attached so its details are logged.
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// Same catch order as AcceptToken, but the inner task is awaited inside the try, so faults
        /// of the returned task are also translated.
        /// </summary>
        public async Task<DAcceptTokenResult> AcceptTokenAsync(byte[] clientToken)
        {
            try
            {
                return await _authApi.AcceptTokenAsync(clientToken);
            }
            catch (PilotServerOfflineException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// The async lambda defers the inner call into SafeCallReturnAsync. Even an exception the
        /// inner method throws before returning a task becomes a faulted task and is translated
        /// there.
        /// </summary>
        public Task<DDatabaseInfo> GetDatabaseInfoAsync(string databaseName, string login, string protectedPassword) =>
            SafeCallReturnAsync(async () => await _authApi.GetDatabaseInfoAsync(databaseName, login, protectedPassword));

        public Task<string> PrepareOidcLoginAsync(string redirectUrl) =>
            SafeCallReturnAsync(async () => await _authApi.PrepareOidcLoginAsync(redirectUrl));

        public Task<string> PrepareOidcLogoutAsync(string identityToken) =>
            SafeCallReturnAsync(async () => await _authApi.PrepareOidcLogoutAsync(identityToken));

        public Task<DOidcLoginResult> ProcessOidcLoginAsync(string data) =>
            SafeCallReturnAsync(async () => await _authApi.ProcessOidcLoginAsync(data));

        public Task<DOidcRefreshTokenResult> RefreshTokenAsync(string refreshToken) =>
            SafeCallReturnAsync(async () => await _authApi.RefreshTokenAsync(refreshToken));

        public Task<string> GetOidcAuthorityAsync() =>
            SafeCallReturnAsync(async () => await _authApi.GetOidcAuthorityAsync());

        /// <summary>
        /// ignoredUseAnyValue and licenseType are passed through untouched; this wrapper does not
        /// look at them.
        /// </summary>
        public void Login(string databaseName, string login, string protectedPassword, bool ignoredUseAnyValue, int licenseType)
        {
            try
            {
                _authApi.Login(databaseName, login, protectedPassword, ignoredUseAnyValue, licenseType);
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (PilotSecurityAccessDeniedException ex)
            {
                _logger.Error($"Login: {ex.Message}");
                // When an inner exception exists, it is cast to PilotSecurityAccessDeniedException
                // and thrown instead of the outer one. An inner exception of any other type would
                // make the cast throw InvalidCastException. With no inner exception, the original
                // is rethrown.
                if (ex.InnerException != null) throw (PilotSecurityAccessDeniedException)ex.InnerException;
                else throw;
            }
            catch (LicenseException ex)
            {
                // Only the message is logged for license errors, not the stack. The converted
                // exception is what the caller sees.
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.Message);
                throw ex.ToServerLicenseException();
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// Runs the inner call through the shared async chain.
        /// </summary>
        public async Task LoginAsync(string databaseName, string login, string protectedPassword, int licenseType)
        {
            await SafeCallAsync(async () => await _authApi.LoginAsync(databaseName, login, protectedPassword, licenseType));
        }

        /// <summary>
        /// Shared error chain for async calls with no result. C# uses the first catch clause that
        /// matches, so the general Exception branch must stay last or it would swallow the specific
        /// cases.
        /// </summary>
        private async Task SafeCallAsync(Func<Task> action)
        {
            try
            {
                await action.Invoke();
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (UnauthorizedException ex)
            {
                // UnauthorizedException is logged and rethrown unchanged. The sync methods have no
                // such branch and would wrap it in PilotServerException.
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod() + " " + (ex));
                throw;
            }
            catch (PilotSecurityAccessDeniedException ex)
            {
                // The "LoginAsync" prefix is fixed. Log entries from ConsumeLicenseAsync,
                // ReleaseLicenseAsync and the administrator login carry it too.
                _logger.Error($"LoginAsync: {ex.Message}");
                if (ex.InnerException != null) throw (PilotSecurityAccessDeniedException)ex.InnerException;
                else throw;
            }
            catch (LicenseException ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod() + " " + (ex));
                throw ex.ToServerLicenseException();
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// The same chain as SafeCallAsync, but it returns the awaited inner result. Every async
        /// member with a result goes through it, apart from AcceptTokenAsync and the two members
        /// that skip the inner object.
        /// </summary>
        private async Task<T> SafeCallReturnAsync<T>(Func<Task<T>> action)
        {
            try
            {
                return await action.Invoke();
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (UnauthorizedException ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod() + " " + (ex));
                throw;
            }
            catch (PilotSecurityAccessDeniedException ex)
            {
                // This also uses the fixed "LoginAsync" prefix, so OIDC and database-info failures
                // are logged under that name.
                _logger.Error($"LoginAsync: {ex.Message}");
                if (ex.InnerException != null) throw (PilotSecurityAccessDeniedException)ex.InnerException;
                else throw;
            }
            catch (LicenseException ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod() + " " + (ex));
                throw ex.ToServerLicenseException();
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// This overload takes a license type and returns no result, so it uses SafeCallAsync.
        /// </summary>
        public async Task LoginWithIdentityAsync(string databaseName, string login, string protectedPassword, int licenseType, SelfIdentity selfIdentity)
        {
            await SafeCallAsync(async () => await _authApi.LoginWithIdentityAsync(databaseName, login, protectedPassword, licenseType, selfIdentity));
        }
        
        /// <summary>
        /// This overload has no license type and returns a SessionInfo, so it uses
        /// SafeCallReturnAsync. The inner overload is chosen by the argument list.
        /// </summary>
        public Task<SessionInfo> LoginWithIdentityAsync(string databaseName, string login, string protectedPassword, SelfIdentity selfIdentity) =>
            SafeCallReturnAsync(async () => await _authApi.LoginWithIdentityAsync(databaseName, login, protectedPassword, selfIdentity));

        /// <summary>
        /// Follows the same branches as Login but has no UnauthorizedException case. The flag is
        /// passed through unchanged.
        /// </summary>
        public void LoginServerAdministrator(string login, string protectedPassword, bool ignoredUseAnyValue)
        {
            try
            {
                _authApi.LoginServerAdministrator(login, protectedPassword, ignoredUseAnyValue);
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (PilotSecurityAccessDeniedException ex)
            {
                _logger.Error($"LoginServerAdministrator: {ex.Message}");
                if (ex.InnerException != null) throw (PilotSecurityAccessDeniedException)ex.InnerException;
                else throw;
            }
            catch (LicenseException ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod() + " " + (ex));
                throw ex.ToServerLicenseException();
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        public async Task LoginServerAdministratorAsync(string login, string protectedPassword)
        {
            await SafeCallAsync(async () => await _authApi.LoginServerAdministratorAsync(login, protectedPassword));
        }

        /// <summary>
        /// Never reaches the inner object and always returns null.
        /// </summary>
        public byte[] GetLicenseInformation()
        {
            return null;
        }

        /// <summary>
        /// There is no access-denied branch here, so such exceptions are wrapped in
        /// PilotServerException. The license branch comes before the offline branch.
        /// </summary>
        public LicenseExternalData GetConsumedLicenseInformation()
        {
            try
            {
                return _authApi.GetConsumedLicenseInformation();
            }
            catch (LicenseException ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.Message);
                throw ex.ToServerLicenseException();
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// Async counterpart of GetLicenseInformation: a completed task whose result is null, and
        /// no inner call.
        /// </summary>
        public Task<byte[]> GetLicenseInformationAsync() => Task.FromResult((byte[]) null);

        public Task<LicenseExternalData> GetConsumedLicenseInformationAsync() =>
            SafeCallReturnAsync(async () => await _authApi.GetConsumedLicenseInformationAsync());

        /// <summary>
        /// Like GetConsumedLicenseInformation, this handles license, offline and general errors
        /// only.
        /// </summary>
        public void ConsumeLicense(int licenseType)
        {
            try
            {
                _authApi.ConsumeLicense(licenseType);
            }
            catch (LicenseException ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.Message);
                throw ex.ToServerLicenseException();
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// The async version goes through SafeCallAsync and so also handles unauthorized and
        /// access-denied cases, unlike the sync ConsumeLicense.
        /// </summary>
        public async Task ConsumeLicenseAsync(int licenseType)
        {
            await SafeCallAsync(async () => await _authApi.ConsumeLicenseAsync(licenseType));
        }

        /// <summary>
        /// Mirrors ConsumeLicense: license errors are converted, offline errors pass through, and
        /// anything else is wrapped.
        /// </summary>
        public void ReleaseLicense(int licenseType)
        {
            try
            {
                _authApi.ReleaseLicense(licenseType);
            }
            catch (LicenseException ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.Message);
                throw ex.ToServerLicenseException();
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        public async Task ReleaseLicenseAsync(int licenseType)
        {
            await SafeCallAsync(async () => await _authApi.ReleaseLicenseAsync(licenseType));
        }

        /// <summary>
        /// Checks license errors first, then access denied, offline and database errors, and
        /// finally the general case.
        /// </summary>
        public DDatabaseInfo GetDatabaseInfo(string databaseName, string login, string protectedPassword, bool ignoredUseAnyValue)
        {
            try
            {
                return _authApi.GetDatabaseInfo(databaseName, login, protectedPassword, ignoredUseAnyValue);
            }
            catch (LicenseException ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.Message);
                throw ex.ToServerLicenseException();
            }
            catch (PilotSecurityAccessDeniedException ex)
            {
                // Logs under the "Login" prefix even though the call is GetDatabaseInfo, then
                // applies the same inner-exception substitution as Login.
                _logger.Error($"Login: {ex.Message}");
                if (ex.InnerException != null) throw (PilotSecurityAccessDeniedException)ex.InnerException;
                else throw;
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (NpgsqlException ex)
            {
                // Npgsql database errors are logged and wrapped exactly as in the general branch
                // that follows.
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// Forwarded with no try block, so any exception from the inner object reaches the caller
        /// unchanged and unlogged.
        /// </summary>
        public void NotifyChangeset(PersonChangeset changeset)
        {
            _authApi.NotifyChangeset(changeset);
        }

        /// <summary>
        /// Forwarded without handling, like the properties near the constructor.
        /// </summary>
        public System.Net.IPEndPoint EndPoint => _authApi.EndPoint;
        public string UserLogin => _authApi.UserLogin;
        public bool IsAdminAuthorized => _authApi.IsAdminAuthorized;
        public AdminAccess AdminAccess => _authApi.AdminAccess;
        public ConcurrentDictionary<Guid, UserSession> UserSessions => _authApi.UserSessions;
        /// <summary>
        /// Returns the inner task directly without awaiting it here, so faults reach the caller
        /// untranslated and unlogged.
        /// </summary>
        public Task AcceptBearerAsync(string bearerToken)
        {
            return _authApi.AcceptBearerAsync(bearerToken);
        }
    }
}
