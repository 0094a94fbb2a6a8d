/*
 * Wraps another IAuthenticationObject and forwards every call to it, adding error logging and
 * turning inner exceptions into server-facing ones. Properties read straight through to the
 * wrapped object, so they always show its current state. Synchronous methods each have their own
 * try/catch. Most async methods go through SafeCallAsync or SafeCallReturnAsync, which share one
 * mapping: offline errors pass through untouched, unauthorized and access-denied errors are logged
 * and rethrown, license errors become server license exceptions, and anything else is logged and
 * replaced by a PilotServerException. The license-information getters, NotifyChangeset and
 * AcceptBearerAsync skip this wrapping.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using log4net;
using Npgsql;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Decorator over IAuthenticationObject: it holds no authentication state of its own, and each
    /// member either reads from or calls the wrapped object.
    /// </summary>
    class AuthenticationApiLogger : IAuthenticationObject
    {
        /// <summary>
        /// Target of every forwarded call and property read; the constructor stores it without a
        /// null check.
        /// </summary>
        private readonly IAuthenticationObject _authApi;
        private readonly ILog _logger;

        /// <summary>
        /// Both arguments are stored as given; a null authApi only fails later, on the first member
        /// that uses it.
        /// </summary>
        public AuthenticationApiLogger(IAuthenticationObject authApi, ILog logger)
        {
            _authApi = authApi;
            _logger = logger;
        }

        /// <summary>
        /// Each of these getters calls the wrapped object on every read, so nothing is cached here.
        /// </summary>
        public DPerson Person => _authApi.Person;

        public string DatabaseName => _authApi.DatabaseName;

        public Guid SessionId => _authApi.SessionId;

        public string Token => _authApi.Token;

        /// <summary>
        /// Only an offline exception or a PilotServerException can leave this method; everything
        /// else is logged and converted.
        /// </summary>
        public DAcceptTokenResult AcceptToken(byte[] clientToken)
        {
            try
            {
                return _authApi.AcceptToken(clientToken);
            }
            catch (PilotServerOfflineException ce)
            {
                // The offline exception is rethrown without logging, so the caller can react to a
                // lost connection itself.
                throw ce;
            }
            catch (System.Exception ae)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ae);
                // The new exception carries only the message text; the original type and stack
                // trace survive only in the log entry written just above.
                throw new PilotServerException(ae.Message);
            }
        }

        /// <summary>
        /// Same mapping as AcceptToken, applied to failures raised while awaiting the inner task.
        /// </summary>
        public async Task<DAcceptTokenResult> AcceptTokenAsync(byte[] clientToken)
        {
            try
            {
                return await _authApi.AcceptTokenAsync(clientToken);
            }
            catch (PilotServerOfflineException ce)
            {
                throw ce;
            }
            catch (System.Exception ae)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ae);
                throw new PilotServerException(ae.Message);
            }
        }

        public Task<DDatabaseInfo> GetDatabaseInfoAsync(string databaseName, string login, string protectedPassword)
        {
            // Because the inner call runs inside the lambda passed to an async helper, even a
            // failure thrown before the inner task starts reaches the caller as a faulted task,
            // already mapped.
            return SafeCallReturnAsync(async () =>
            {
                return await _authApi.GetDatabaseInfoAsync(databaseName, login, protectedPassword);
            });
        }

        public Task<string> PrepareOidcLoginAsync(string redirectUrl)
        {
            return SafeCallReturnAsync(async () =>
            {
                return await _authApi.PrepareOidcLoginAsync(redirectUrl);
            });
        }

        public Task<string> PrepareOidcLogoutAsync(string identityToken)
        {
            return SafeCallReturnAsync(async () =>
            {
                return await _authApi.PrepareOidcLogoutAsync(identityToken);
            });
        }

        public Task<DOidcLoginResult> ProcessOidcLoginAsync(string data)
        {
            return SafeCallReturnAsync(async () =>
            {
                return await _authApi.ProcessOidcLoginAsync(data);
            });
        }

        public Task<DOidcRefreshTokenResult> RefreshTokenAsync(string refreshToken)
        {
            return SafeCallReturnAsync(async () =>
            {
                return await _authApi.RefreshTokenAsync(refreshToken);
            });
        }

        public Task<string> GetOidcAuthorityAsync()
        {
            return SafeCallReturnAsync(async () =>
            {
                return await _authApi.GetOidcAuthorityAsync();
            });
        }

        /// <summary>
        /// ignoredUseAnyValue and licenseType pass to the inner Login unchanged. Catch order
        /// matters: the specific clauses must come before System.Exception, or it would catch those
        /// errors first.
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
            catch (PilotSecurityAccessDeniedException ae)
            {
                _logger.Error("Login: " + ae.Message);
                // When an inner exception exists, it is thrown in place of the wrapper. The cast
                // needs that inner exception to be a PilotSecurityAccessDeniedException.
                if (ae.InnerException != null)
                    throw (PilotSecurityAccessDeniedException)ae.InnerException;
                throw;
            }
            catch (LicenseException le)
            {
                // For license errors only the message is logged, then converted with
                // ToServerLicenseException so callers see the server-side license type.
                _logger.Error(MethodBase.GetCurrentMethod()?.ToString() + " " + le.Message);
                throw le.ToServerLicenseException();
            }
            catch (System.Exception ae)
            {
                // Any other failure is logged with its full exception and replaced by a
                // PilotServerException.
                _logger.Error(MethodBase.GetCurrentMethod(), ae);
                throw new PilotServerException(ae.Message);
            }
        }

        /// <summary>
        /// Uses the shared SafeCallAsync mapping, which unlike Login also logs and rethrows
        /// UnauthorizedException unchanged.
        /// </summary>
        public async Task LoginAsync(string databaseName, string login, string protectedPassword, int licenseType)
        {
            await SafeCallAsync(async () =>
            {
                await _authApi.LoginAsync(databaseName, login, protectedPassword, licenseType);
            });
        }

        /// <summary>
        /// Shared error mapping for async calls with no result. Offline errors pass through
        /// silently, unauthorized and access-denied errors are logged and rethrown, license errors
        /// are converted, and every other exception becomes a PilotServerException.
        /// </summary>
        private async Task SafeCallAsync(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (UnauthorizedException ue)
            {
                _logger.Error(MethodBase.GetCurrentMethod()?.ToString() + " " + ue);
                throw;
            }
            catch (PilotSecurityAccessDeniedException ae)
            {
                // This prefix is fixed text, so every caller routed through here logs with the
                // same label.
                _logger.Error("LoginAsync: " + ae.Message);
                if (ae.InnerException != null)
                    throw (PilotSecurityAccessDeniedException)ae.InnerException;
                throw;
            }
            catch (LicenseException le)
            {
                _logger.Error(MethodBase.GetCurrentMethod()?.ToString() + " " + le);
                // The license exception is logged in full (its ToString), not just its message,
                // before being converted.
                throw le.ToServerLicenseException();
            }
            catch (System.Exception ae)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ae);
                throw new PilotServerException(ae.Message);
            }
        }

        /// <summary>
        /// Generic twin of SafeCallAsync for calls that return a value. The awaited result is
        /// returned unchanged when no exception occurs, and the catch clauses match SafeCallAsync
        /// clause by clause.
        /// </summary>
        private async Task<T> SafeCallReturnAsync<T>(Func<Task<T>> action)
        {
            try
            {
                return await action();
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (UnauthorizedException ue)
            {
                _logger.Error(MethodBase.GetCurrentMethod()?.ToString() + " " + ue);
                throw;
            }
            catch (PilotSecurityAccessDeniedException ae)
            {
                _logger.Error("LoginAsync: " + ae.Message);
                if (ae.InnerException != null)
                    throw (PilotSecurityAccessDeniedException)ae.InnerException;
                throw;
            }
            catch (LicenseException le)
            {
                _logger.Error(MethodBase.GetCurrentMethod()?.ToString() + " " + le);
                throw le.ToServerLicenseException();
            }
            catch (System.Exception ae)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ae);
                throw new PilotServerException(ae.Message);
            }
        }

        /// <summary>
        /// Overload that takes a license type and returns nothing; errors are mapped by
        /// SafeCallAsync.
        /// </summary>
        public async Task LoginWithIdentityAsync(string databaseName, string login, string protectedPassword, int licenseType, SelfIdentity selfIdentity)
        {
            await SafeCallAsync(async () =>
            {
                await _authApi.LoginWithIdentityAsync(databaseName, login, protectedPassword, licenseType, selfIdentity);
            });
        }

        /// <summary>
        /// Overload without a license type that returns the inner SessionInfo, mapped by
        /// SafeCallReturnAsync.
        /// </summary>
        public Task<SessionInfo> LoginWithIdentityAsync(string databaseName, string login, string protectedPassword, SelfIdentity selfIdentity)
        {
            return SafeCallReturnAsync(async () =>
            {
                return await _authApi.LoginWithIdentityAsync(databaseName, login, protectedPassword, selfIdentity);
            });
        }

        /// <summary>
        /// Same catch structure as Login, with its own log prefix for access-denied errors.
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
            catch (PilotSecurityAccessDeniedException ae)
            {
                // Logs only the message here; the inner exception, if any, replaces the outer one
                // as in Login.
                _logger.Error("LoginServerAdministrator: " + ae.Message);
                if (ae.InnerException != null)
                    throw (PilotSecurityAccessDeniedException)ae.InnerException;
                throw;
            }
            catch (LicenseException le)
            {
                _logger.Error(MethodBase.GetCurrentMethod()?.ToString() + " " + le);
                throw le.ToServerLicenseException();
            }
            catch (System.Exception ae)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ae);
                throw new PilotServerException(ae.Message);
            }
        }

        public Task LoginServerAdministratorAsync(string login, string protectedPassword)
        {
            return SafeCallAsync(async () =>
            {
                await _authApi.LoginServerAdministratorAsync(login, protectedPassword);
            });
        }

        /// <summary>
        /// Returns null without asking the wrapped object, so callers of this wrapper never get
        /// license bytes from it.
        /// </summary>
        public byte[] GetLicenseInformation()
        {
            return null;
        }

        /// <summary>
        /// License errors are checked first here, then offline errors; the two clauses handle
        /// different types, so their order does not change which one matches.
        /// </summary>
        public LicenseExternalData GetConsumedLicenseInformation()
        {
            try
            {
                return _authApi.GetConsumedLicenseInformation();
            }
            catch (LicenseException le)
            {
                _logger.Error(MethodBase.GetCurrentMethod()?.ToString() + " " + le.Message);
                throw le.ToServerLicenseException();
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (System.Exception ae)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ae);
                throw new PilotServerException(ae.Message);
            }
        }

        /// <summary>
        /// Async form of GetLicenseInformation: an already-completed task whose result is null,
        /// again without calling the wrapped object.
        /// </summary>
        public Task<byte[]> GetLicenseInformationAsync() => Task.FromResult<byte[]>(null);

        public Task<LicenseExternalData> GetConsumedLicenseInformationAsync()
        {
            return SafeCallReturnAsync(async () =>
            {
                return await _authApi.GetConsumedLicenseInformationAsync();
            });
        }

        /// <summary>
        /// Converts license failures and passes offline failures through. There is no access-denied
        /// clause, so such errors fall to the general catch and become PilotServerException.
        /// </summary>
        public void ConsumeLicense(int licenseType)
        {
            try
            {
                _authApi.ConsumeLicense(licenseType);
            }
            catch (LicenseException le)
            {
                _logger.Error(MethodBase.GetCurrentMethod()?.ToString() + " " + le.Message);
                throw le.ToServerLicenseException();
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (System.Exception ae)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ae);
                throw new PilotServerException(ae.Message);
            }
        }

        /// <summary>
        /// Routed through SafeCallAsync, so unlike the synchronous ConsumeLicense it also has
        /// explicit handling for unauthorized and access-denied errors.
        /// </summary>
        public Task ConsumeLicenseAsync(int licenseType)
        {
            return SafeCallAsync(async () =>
            {
                await _authApi.ConsumeLicenseAsync(licenseType);
            });
        }

        /// <summary>
        /// Same mapping as ConsumeLicense, applied to releasing a license of the given type.
        /// </summary>
        public void ReleaseLicense(int licenseType)
        {
            try
            {
                _authApi.ReleaseLicense(licenseType);
            }
            catch (LicenseException le)
            {
                _logger.Error(MethodBase.GetCurrentMethod()?.ToString() + " " + le.Message);
                throw le.ToServerLicenseException();
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (System.Exception ae)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ae);
                throw new PilotServerException(ae.Message);
            }

        }

        public Task ReleaseLicenseAsync(int licenseType)
        {
            return SafeCallAsync(async () =>
            {
                await _authApi.ReleaseLicenseAsync(licenseType);
            });
        }

        /// <summary>
        /// Handles license, access-denied and offline errors like Login. NpgsqlException has its
        /// own clause but is treated the same as the general catch: logged, then wrapped in
        /// PilotServerException.
        /// </summary>
        public DDatabaseInfo GetDatabaseInfo(string databaseName, string login, string protectedPassword, bool ignoredUseAnyValue)
        {
            try
            {
                return _authApi.GetDatabaseInfo(databaseName, login, protectedPassword, ignoredUseAnyValue);
            }
            catch (LicenseException le)
            {
                _logger.Error(MethodBase.GetCurrentMethod()?.ToString() + " " + le.Message);
                throw le.ToServerLicenseException();
            }
            catch (PilotSecurityAccessDeniedException ae)
            {
                _logger.Error("Login: " + ae.Message);
                if (ae.InnerException != null)
                    throw (PilotSecurityAccessDeniedException)ae.InnerException;
                throw;
            }
            catch (PilotServerOfflineException)
            {
                throw;
            }
            catch (NpgsqlException nex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), nex);
                throw new PilotServerException(nex.Message);
            }
            catch (System.Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards the changeset directly, with no logging or mapping. The cast throws
        /// InvalidCastException if the wrapped object does not implement ICallbackWrapperListener.
        /// </summary>
        public void NotifyChangeset(PersonChangeset changeset)
        {
            ((ICallbackWrapperListener)_authApi).NotifyChangeset(changeset);
        }

        public IPEndPoint EndPoint => _authApi.EndPoint;

        public string UserLogin => _authApi.UserLogin;

        public bool IsAdminAuthorized => _authApi.IsAdminAuthorized;

        public AdminAccess AdminAccess => _authApi.AdminAccess;

        /// <summary>
        /// Returns the dictionary that the wrapped object's property returns, so changes made
        /// through it act on that same collection.
        /// </summary>
        public ConcurrentDictionary<Guid, Welletec.Pilot.LicenseCoreShared.UserSession> UserSessions => _authApi.UserSessions;

        /// <summary>
        /// Returns the inner task directly, with no error mapping, so its failures reach the caller
        /// in their original types.
        /// </summary>
        public Task AcceptBearerAsync(string bearerToken)
        {
            return _authApi.AcceptBearerAsync(bearerToken);
        }
    }
}
