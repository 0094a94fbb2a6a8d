/*
 * Manages one client connection's authentication session against the server. It first builds a
 * security context from Kerberos tokens, a bearer token or an OIDC browser login. It then logs a
 * user into a named database or an administrator into the server, and consumes and releases
 * workplace licenses through the license connection pool. A user login sets Person and _database,
 * and license consumption reads both, so login must come before any license call. Each consumed
 * license is recorded as a UserSession in UserSessions, and DisposeAsync releases those, logs an
 * administrator out and disposes the security context.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Auth;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Security;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using static Welletec.Pilot.Core.ImmutableExtensions;
using OrganizationInfo = Welletec.Pilot.DataClasses.OrganizationInfo;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Holds mutable per-connection state that successive calls build on: security context,
    /// authenticated person, database, consumed licenses and OIDC client state.
    /// </summary>
    public class AuthenticationObject : IAuthenticationObject, IAuthenticationApi, IAuthenticationAsyncApi, ICallbackWrapperListener, IAsyncDisposable
    {
        private readonly IDatabaseProvider _databaseProvider;
        private readonly IServerAdminManager _adminManager;
        private readonly IWindowsAuth _windowsAuth;
        private readonly ILdapAuth _ldapAuth;
        private readonly ILicenseConnectionPool _licenseConnectionPool;
        private readonly IDatabaseLogicFactory _databaseLogicFactory;
        private readonly IMetricsEventsInvoker _metricsEvents;
        /// <summary>
        /// A Guid.Empty session id makes DisposeAsync skip license release entirely.
        /// </summary>
        private readonly Guid _sessionId;
        private readonly HashSet<EventKind> _ignoreUserActionsLogging;
        private readonly IPEndPoint _endPoint;
        private readonly string _ipAddress;
        private readonly bool _isClustered;
        /// <summary>
        /// Set by every login path and used afterwards for license consumption, journal writes and
        /// person refreshes.
        /// </summary>
        private IDatabase _database;
        private string _databaseName;
        /// <summary>
        /// Kerberos, bearer or OIDC context; passed into user and administrator authentication and
        /// disposed in DisposeAsync.
        /// </summary>
        private ISecurityContext _securityContext;
        private bool _isAdminAuthorized;
        private OidcClient _oidcClient;
        /// <summary>
        /// Produced by PrepareOidcLoginAsync and required by ProcessOidcLoginAsync, so both calls
        /// must reach the same instance.
        /// </summary>
        private AuthorizeState _state;

        /// <summary>
        /// One entry per consumed license, keyed by a fresh Guid, so the same license type can
        /// appear more than once for this session.
        /// </summary>
        public ConcurrentDictionary<Guid, UserSession> UserSessions { get; } = new ConcurrentDictionary<Guid, UserSession>();

        /// <summary>
        /// License from the primary consumption; once non-null, the private
        /// ConsumeLicenseAsync(int?, SelfIdentity) returns the cached _licenseType instead of
        /// consuming again.
        /// </summary>
        private LicenseDataEx _licenseConsumed;
        private IUserActionLogger _userActionLogger;
        private int _licenseType;
        /// <summary>
        /// Empty until a user login completes.
        /// </summary>
        private string _token = string.Empty;
        /// <summary>
        /// Together with _authenticatedDatabaseName, lets a repeated login for the same login and
        /// database skip re-authentication.
        /// </summary>
        private string _authenticatedLogin;
        private string _authenticatedDatabaseName;
        /// <summary>
        /// Computed once for the type from the first active Ethernet interface that has a gateway;
        /// an empty string when none qualifies.
        /// </summary>
        private static readonly string HostName = GetLocalIPv4(NetworkInterfaceType.Ethernet);

        public AuthenticationObject(IDatabaseProvider databaseProvider,
            IServerAdminManager adminManager,
            IWindowsAuth windowsAuth,
            ILdapAuth ldapAuth,
            ILicenseConnectionPool licenseConnectionPool,
            IDatabaseLogicFactory databaseLogicFactory,
            IMetricsEventsInvoker metricsEvents,
            IPEndPoint endPoint,
            Guid sessionId,
            HashSet<EventKind> ignoreUserActionsLogging,
            bool isClustered = false)
        {
            _databaseProvider = databaseProvider;
            _adminManager = adminManager;
            _windowsAuth = windowsAuth;
            _ldapAuth = ldapAuth;
            _licenseConnectionPool = licenseConnectionPool;
            _databaseLogicFactory = databaseLogicFactory;
            _metricsEvents = metricsEvents;
            _endPoint = endPoint;
            // The endpoint's address is read here, so construction needs a non-null endpoint.
            _ipAddress = _endPoint.Address.ToString();
            _isClustered = isClustered;
            _sessionId = sessionId;
            _ignoreUserActionsLogging = ignoreUserActionsLogging;
        }
        public DPerson Person { get; private set; }
        public string DatabaseName => _databaseName;

        public Guid SessionId => _sessionId;

        public IPEndPoint EndPoint => _endPoint;

        public string UserLogin { get; set; }

        public bool IsAdminAuthorized => _isAdminAuthorized;

        public AdminAccess AdminAccess
        {
            get
            {
                // Reports no access until LoginServerAdministratorAsync has succeeded.
                if (!_isAdminAuthorized)
                    return AdminAccess.None;

                // The administrator is looked up on every read, so one removed after login raises
                // access denied instead of keeping stale rights.
                var administrator = _adminManager.GetAdministrator(UserLogin);
                if (administrator == null)
                    throw new PilotSecurityAccessDeniedException("The administrator " + UserLogin + " no longer exists");
                return administrator.Access;
            }
        }

        public DAcceptTokenResult AcceptToken(byte[] clientToken)
        {
            PersistedInputValidator.Bytes(clientToken, ServerInputLimits.Current.MaxTokenLength, nameof(clientToken));
            // A context of another kind gives null here and is replaced by a fresh Kerberos
            // context, while an existing Kerberos context is reused across handshake legs.
            var context = _securityContext as IKerberosContext;
            if (context == null)
            {
                context = _windowsAuth.CreateKerberosContext();
                _securityContext = context;
            }

            // Once the handshake is accepted, further tokens are ignored and no server token is
            // returned.
            if (context.IsAccepted)
                return new DAcceptTokenResult
                {
                    ContinueNeeded = false
                };

            // Multi-leg handshake: the client sends the returned server token back and calls again
            // while ContinueNeeded is true.
            context.AcceptToken(clientToken, out var serverToken, out var continueNeeded);

            return new DAcceptTokenResult
            {
                ServerToken = serverToken,
                ContinueNeeded = continueNeeded
            };
        }

        public Task<DAcceptTokenResult> AcceptTokenAsync(byte[] clientToken)
        {
            return Task.FromResult(AcceptToken(clientToken));
        }

        public async Task AcceptBearerAsync(string bearerToken)
        {
            PersistedInputValidator.String(bearerToken, ServerInputLimits.Current.MaxTokenLength, nameof(bearerToken));
            // An existing context absorbs the bearer itself; with no context, only a non-empty
            // token creates an OIDC context, and an empty one leaves the context null.
            if (_securityContext != null)
            {
                await _securityContext.AcceptBearerAsync(bearerToken, _adminManager);
            }
            else
            {
                if (!string.IsNullOrEmpty(bearerToken))
                    _securityContext = await OidcSecurityContext.FromBearerAsync(bearerToken, _adminManager);
            }
        }

        /// <summary>
        /// Blocks on the async login; the boolean argument is not passed on.
        /// </summary>
        public void Login(string databaseName, string login, string protectedPassword, bool ignoredUseAnyValue, int licenseType)
            => LoginAsync(databaseName, login, protectedPassword, licenseType).GetAwaiter().GetResult();

        public async Task LoginAsync(string databaseName, string login, string protectedPassword, int licenseType)
        {
            // Login must run first because license consumption reads Person and _database; an
            // explicit license type skips the pool's type lookup.
            _database = await LoginInternalAsync(databaseName, login, protectedPassword);
            await ConsumeLicenseAsync(licenseType, null);
            UserLogin = login;
            // Built from the database's string form, the database name, the login and the type;
            // for example, database "db", login "ann" and type 500 append "dbann500" to the
            // database text.
            _token = _database?.ToString() + databaseName + login + licenseType;
        }

        public async Task LoginWithIdentityAsync(string databaseName, string login, string protectedPassword, int licenseType, SelfIdentity selfIdentity)
        {
            // Same sequence as LoginAsync, but the self identity's id is stored in the license
            // session.
            PersistedInputValidator.Validate(selfIdentity);
            _database = await LoginInternalAsync(databaseName, login, protectedPassword);
            await ConsumeLicenseAsync(licenseType, selfIdentity);
            UserLogin = login;
            _token = _database?.ToString() + databaseName + login + licenseType;
        }

        public async Task<SessionInfo> LoginWithIdentityAsync(string databaseName, string login, string protectedPassword, SelfIdentity selfIdentity)
        {
            PersistedInputValidator.Validate(selfIdentity);
            _database = await LoginInternalAsync(databaseName, login, protectedPassword);
            // A null type lets the license pool choose the type from the user's login, database
            // and main position.
            var licenseType = await ConsumeLicenseAsync(null, selfIdentity);
            UserLogin = login;
            _token = _database?.ToString() + databaseName + login + licenseType;

            // License data is fetched as XML bytes and parsed only to report the licensed
            // organisation, which is null when the data has no LicenseData.
            byte[] result = await _licenseConnectionPool.GetLicenseDataAsync();

            LicenseDataEx licenseData;
            using (var stream = new MemoryStream(result))
            {
                licenseData = LicenseDataEx.FromXml(stream);
            }
            return new SessionInfo
            {
                LicenseType = licenseType,
                LicensedOrganisationName = licenseData.LicenseData?.OrganizationInfo.ToString(),
                SessionId = _sessionId
            };
        }

        public void LoginServerAdministrator(string login, string protectedPassword, bool ignoredUseAnyValue)
            => LoginServerAdministratorAsync(login, protectedPassword).GetAwaiter().GetResult();

        public async Task LoginServerAdministratorAsync(string login, string protectedPassword)
        {
            try
            {
                // Cleared first, so a failed attempt leaves the session unauthorized even after an
                // earlier successful administrator login.
                _isAdminAuthorized = false;
                AuthenticationInputLimits.ValidateLogin(login);
                PersistedInputValidator.String(protectedPassword, ServerInputLimits.Current.MaxPasswordLength, nameof(protectedPassword));
                // The password arrives AES-protected and is decrypted only here; any
                // authentication failure is thrown and handled below.
                await _adminManager.AuthAsync(login, AesEx.DecryptAes(protectedPassword), _securityContext, _endPoint);
                _isAdminAuthorized = true;
                UserLogin = login;
                _metricsEvents.RaiseOnAdministratorAuth(login, true, _sessionId, null);
            }
            catch (Exception ex)
            {
                // The failure event carries only a truncated preview of the login, because the
                // rejected login may be arbitrarily long; the original exception is then rethrown.
                _metricsEvents.RaiseOnAdministratorAuth(AuditText.Preview(login, AuditText.MaxLoginLength), false, _sessionId, ex);
                throw;
            }
        }

        public string Token => _token;

        public byte[] GetLicenseInformation()
        {
            return GetLicenseInformationAsync().GetAwaiter().GetResult();
        }

        public LicenseExternalData GetConsumedLicenseInformation()
        {
            return GetConsumedLicenseInformationAsync().GetAwaiter().GetResult();
        }

        public Task<byte[]> GetLicenseInformationAsync() => _licenseConnectionPool.GetLicenseDataAsync();

        /// <summary>
        /// There are three outcomes: null when no primary license has been consumed, IsDamaged when
        /// the license has no LicenseData, otherwise the mapped details.
        /// </summary>
        public Task<LicenseExternalData> GetConsumedLicenseInformationAsync()
        {
            if (_licenseConsumed == null)
                return Task.FromResult<LicenseExternalData>(null);

            if (_licenseConsumed?.LicenseData == null)
                return Task.FromResult(new LicenseExternalData { IsDamaged = true });

            var organisationInfo = _licenseConsumed.LicenseData.OrganizationInfo;
            var licenseData = new LicenseExternalData
            {
                OrganizationInfo = new OrganizationInfo(organisationInfo.Name, organisationInfo.Inn, organisationInfo.Address, organisationInfo.ContactInfo),
                IsExpired = _licenseConsumed.IsExpired,
                NonCommercialUsage = _licenseConsumed.LicenseData.NonCommercialUsage,
                IsCorrupted = _licenseConsumed.IsCorrupted
            };
            // A license record yields expiry and trial flags; without one, the license is reported
            // as free and ValidTo stays unset.
            if (_licenseConsumed.LicenseData.License != null)
            {
                licenseData.ValidTo = _licenseConsumed.LicenseData.License.ValidTo;
                licenseData.IsFreeLicense = false;
                licenseData.IsTrial = _licenseConsumed.LicenseData.License.IsTrial;
                licenseData.IsTemporary = _licenseConsumed.LicenseData.License.IsTemporary;
            }
            else
            {
                licenseData.IsFreeLicense = true;
            }
               
            return Task.FromResult(licenseData);
        }

        public void ConsumeLicense(int licenseType)
        {
            ConsumeLicenseAsync(licenseType).GetAwaiter().GetResult();
        }

        public async Task ConsumeLicenseAsync(int licenseType)
        {
            // Types below 500 are rejected; extra licenses pass primaryLicense false, so
            // _licenseConsumed and _licenseType stay as they were.
            if (licenseType < 500)
                throw new ServerLicenseException("Incorrect license type");

            await ConsumeLicenseAsync(_database, licenseType, null, false);
        }

        public void ReleaseLicense(int licenseType)
        {
            ReleaseLicenseAsync(licenseType).GetAwaiter().GetResult();
        }

        public async Task ReleaseLicenseAsync(int licenseType)
        {
            if (licenseType < 500)
                throw new ServerLicenseException("Incorrect license type");

            await ReleaseLicenseCoreAsync(licenseType);
        }

        /// <summary>
        /// Releases the first session entry matching this session id and type; with no match,
        /// nothing happens.
        /// </summary>
        public async Task ReleaseLicenseCoreAsync(int licenseType)
        {
            var session = UserSessions.FirstOrDefault(s => s.Value.SessionId == _sessionId && s.Value.LicenseType == licenseType);
            if (session.Value == null)
                return;

            var isReleased = await _licenseConnectionPool.ReleaseAsync(session.Value, licenseType);
            // When the pool refuses the release, the entry stays in UserSessions and no events or
            // journal record are produced.
            if (!isReleased)
                return;

            int consumedCount = await _licenseConnectionPool.LicenseHolder.GetCurrentWorkplacesCountAsync(licenseType);

            _metricsEvents.RaiseLicenseReleased(Person.Login, SessionId, licenseType, consumedCount);
            // The logger exists only after an authentication attempt, so releases before any login
            // write no journal entry.
            if (_userActionLogger != null)
            {
                await _database.ServerStoragePool.UseJournalWriterAsync(async writer =>
                {
                    await _userActionLogger.LogLicenseReleasingAsync(_ipAddress, SessionId, licenseType, DateTime.UtcNow, consumedCount, Person, writer);
                });
            }
            // Removal comes last, so the entry still counts as held if an earlier step throws.
            UserSessions.TryRemove(session.Key, out _);
        }

        public DDatabaseInfo GetDatabaseInfo(string databaseName, string login, string protectedPassword, bool ignoredUseAnyValue)
        {
            return GetDatabaseInfoAsync(databaseName, login, protectedPassword).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Authenticates and returns database information without consuming any license, attaching
        /// the authenticated person to the result.
        /// </summary>
        public async Task<DDatabaseInfo> GetDatabaseInfoAsync(string databaseName, string login, string protectedPassword)
        {
            _databaseName = databaseName;
            _database = await LoginInternalAsync(databaseName, login, protectedPassword);
            UserLogin = login;
            var logic = _databaseLogicFactory.Create(_database);
            var result = await logic.GetDatabaseInfoAsync();
            result.Person = Person;
            return result;
        }

        public async Task<string> PrepareOidcLoginAsync(string redirectUrl)
        {
            // Fails when no OIDC server is configured; otherwise the client is built or rebuilt
            // for this redirect URL, and the state is stored for the callback.
            PersistedInputValidator.String(redirectUrl, ServerInputLimits.Current.MaxRedirectUrlLength, nameof(redirectUrl));
            var oidcServer = _adminManager.GetOidcServer();
            if (oidcServer == null)
                throw new PilotServerException("OIDC Server is not configured");

            EnsureOidcClient(redirectUrl);

            _state = await _oidcClient.PrepareLoginAsync();

            return _state.StartUrl;
        }

        public async Task<string> PrepareOidcLogoutAsync(string identityToken)
        {
            PersistedInputValidator.String(identityToken, ServerInputLimits.Current.MaxTokenLength, nameof(identityToken));
            EnsureOidcClient();
            var request = new LogoutRequest();
            // Without an identity token, the request goes out with no hint and the default display
            // mode.
            if (!string.IsNullOrEmpty(identityToken))
            {
                request.IdTokenHint = identityToken;
                request.BrowserDisplayMode = DisplayMode.Hidden;
            }

            return await _oidcClient.PrepareLogoutAsync(request);
        }

        public async Task<DOidcLoginResult> ProcessOidcLoginAsync(string data)
        {
            PersistedInputValidator.String(data, ServerInputLimits.Current.MaxTokenLength, nameof(data));
            // The authorize state held in this object pairs the response with the earlier prepare
            // call.
            if (_state == null)
                throw new PilotServerException("PrepareOidcLoginAsync is not called");
            EnsureOidcClient();
            var loginResult = await _oidcClient.ProcessResponseAsync(data, _state);
            if (loginResult.IsError)
                throw new PilotSecurityAccessDeniedException("OIDC login failed: " + loginResult.Error);

            // The access token replaces any existing security context, so a following user login
            // authenticates through OIDC.
            var securityContext = await OidcSecurityContext.FromBearerAsync(loginResult.AccessToken, _adminManager);
            _securityContext = securityContext;
            return new DOidcLoginResult
            {
                Login = securityContext.Login,
                AccessToken = loginResult.AccessToken,
                RefreshToken = loginResult.RefreshToken,
                IdentityToken = loginResult.IdentityToken
            };
        }

        public async Task<DOidcRefreshTokenResult> RefreshTokenAsync(string refreshToken)
        {
            PersistedInputValidator.String(refreshToken, ServerInputLimits.Current.MaxTokenLength, nameof(refreshToken));
            EnsureOidcClient();
            // Failures come back through IsError rather than as exceptions, and the security
            // context is left untouched.
            var result = await _oidcClient.RefreshTokenAsync(refreshToken);
            return new DOidcRefreshTokenResult
            {
                IsError = result.IsError,
                AccessToken = result.AccessToken,
                RefreshToken = result.RefreshToken
            };
        }

        public Task<string> GetOidcAuthorityAsync()
        {
            var oidcServer = _adminManager.GetOidcServer();
            // Null when no OIDC server is configured.
            return Task.FromResult(oidcServer?.Authority);
        }

        private void EnsureOidcClient(string redirectUrl = null)
        {
            // An existing client is reused when no redirect is given or the redirect is unchanged;
            // a different redirect rebuilds it with fresh server settings.
            if (_oidcClient != null && (redirectUrl == null ||_oidcClient.Options.RedirectUri == redirectUrl))
                return;

            var oidcServer = _adminManager.GetOidcServer();
            if (oidcServer == null)
                throw new PilotServerException("OIDC Server is not configured");

            var options = new OidcClientOptions
            {
                Authority = oidcServer.Authority,
                ClientId = oidcServer.ClientId,
                ClientSecret = oidcServer.ClientSecret,
                Scope = oidcServer.Scope,
                RedirectUri = redirectUrl,
                LoadProfile = false,
                Policy = { Discovery = { RequireHttps = Uri.TryCreate(oidcServer.Authority, UriKind.Absolute, out var authorityUri) && authorityUri.Scheme == Uri.UriSchemeHttps } },
                DisablePushedAuthorization = oidcServer.DisablePushedAuthorization
            };

            _oidcClient = new OidcClient(options);
        }

        public async ValueTask DisposeAsync()
        {
            // ConcurrentDictionary allows enumeration while ReleaseLicenseCoreAsync removes
            // entries; entries whose release the pool refuses remain.
            if (_sessionId != Guid.Empty)
            {
                foreach (var session in UserSessions)
                {
                    await ReleaseLicenseCoreAsync(session.Value.LicenseType);
                }
            }
            // Logs the administrator out of the admin manager only if administrator login
            // succeeded.
            if (_isAdminAuthorized)
                await _adminManager.LogoutAsync(UserLogin, _endPoint);

            _securityContext?.Dispose();
            
            // The session-closed event is raised only if the earlier steps did not throw.
            _metricsEvents.RaiseSessionClosed(_sessionId);
        }

        private async Task<int> ConsumeLicenseAsync(IDatabase dataBase, int? licenseType, SelfIdentity selfIdentity, bool primaryLicense = true)
        {
            // Person must already be set by a login, since the main position and login drive both
            // the type lookup and the session record.
            var position = Person.MainPosition();
            var userLogin = Person.Login;

            if (licenseType == null)
            {
                licenseType = await _licenseConnectionPool.GetProductLicenseTypeAsync(userLogin, dataBase, position);
            }

            // An unknown position falls back to an empty organisation unit, whose title then seeds
            // the path.
            if (!dataBase.OrganisationUnits.TryGetValue(position, out var orgUnit))
                orgUnit = new DOrganisationUnit();
            var positionTitle = GetFullOrgUnitPath(dataBase, orgUnit, orgUnit.Title);

            var userSession = new UserSession(_sessionId, licenseType.Value, dataBase.DatabaseId, HostName,
                GetIpAddress(), userLogin, positionTitle, selfIdentity?.Id, Guid.Empty, Person.DisplayName);
            // The session is registered in UserSessions before the pool call, so release and
            // dispose can find it by session id and type.
            UserSessions.TryAdd(Guid.NewGuid(), userSession);
            try
            {
                var license = await _licenseConnectionPool.ConsumeAsync(userSession, dataBase, position);
                // Only the primary consumption is recorded for license reporting and for the skip
                // check in the wrapper.
                if (primaryLicense)
                    _licenseConsumed = license;

                var consumedCount = await _licenseConnectionPool.LicenseHolder.GetCurrentWorkplacesCountAsync(licenseType.Value);
                _metricsEvents.RaiseLicenseConsumed(Person.Login, SessionId, licenseType.Value, consumedCount);
                // A journal entry is written only when the pool returned a license and a logger
                // exists.
                if (_userActionLogger != null && license != null)
                {
                    await _database.ServerStoragePool.UseJournalWriterAsync(async writer =>
                    {
                        await _userActionLogger.LogLicenseConsumingAsync(_ipAddress, SessionId, licenseType.Value, DateTime.UtcNow, consumedCount, Person, writer);
                    });
                }
            }
            catch (Exception e)
            {
                // Failures are reported with the current workplace count, and the original
                // exception is rethrown.
                var errorCount = await _licenseConnectionPool.LicenseHolder.GetCurrentWorkplacesCountAsync(licenseType.Value);
                _metricsEvents.RaiseLicenseConsumeError(Person.Login, SessionId, licenseType.Value, errorCount, e);
                throw;
            }
            
            return licenseType.Value;
        }

        private async Task<int> ConsumeLicenseAsync(int? licenseType, SelfIdentity selfIdentity)
        {
            // Makes the primary consumption idempotent for this object: later logins return the
            // cached type.
            if (_licenseConsumed != null)
                return _licenseType;

            if (_isClustered)
            {
                // In cluster mode, the holder's license codes must include one of the two codes
                // checked here before consumption is attempted.
                var licenseCodes = await _licenseConnectionPool.LicenseHolder.GetLicenseCodesAsync();
                if (!licenseCodes.Any(x => x == 90 || x == 103))
                    throw new LicenseException("Pilot-ICE Enterprise or Pilot BIM license required to work with cluster mode");
            }

            licenseType = await ConsumeLicenseAsync(_database, licenseType, selfIdentity, true);
            _licenseType = licenseType.Value;
            return licenseType.Value;
        }

        void ICallbackWrapperListener.NotifyChangeset(PersonChangeset changeset)
        {
            // Refreshes the cached person only for a strictly newer changeset; equal or older
            // change ids are ignored.
            if (!(Person.LastChange < changeset.LastChangeId))
                return;

            Person = _database.People[Person.Id].Dto;
        }

        private async Task<IDatabase> LoginInternalAsync(string databaseName, string login, string protectedPassword)
        {
            AuthenticationInputLimits.ValidateLogin(login);
            PersistedInputValidator.String(databaseName, ServerInputLimits.Current.MaxDatabaseNameLength, nameof(databaseName));
            PersistedInputValidator.String(protectedPassword, ServerInputLimits.Current.MaxPasswordLength, nameof(protectedPassword));
            
            _databaseName = databaseName;
            var db = _databaseProvider.GetDatabase(databaseName);
            // A repeat login for the same login and database returns early without decrypting or
            // checking the password again.
            if (Person != null && _authenticatedLogin != null && login == _authenticatedLogin && databaseName == _authenticatedDatabaseName)
                return db;

            var password = AesEx.DecryptAes(protectedPassword);

            // A new logger is bound to this database on each authentication attempt.
            _userActionLogger = new UserActionLogger(db, _ignoreUserActionsLogging);
            var logic = _databaseLogicFactory.Create(db);

            try
            {
                // Authentication uses the server's configured mode, and may use the LDAP, Windows
                // or security-context mechanisms passed in.
                var person = await logic.AuthAsync(login, password, _ldapAuth, _windowsAuth, _securityContext, _endPoint, _adminManager.GetAuthenticationMode());
                Person = person.Dto;
                _authenticatedLogin = login;
                _authenticatedDatabaseName = databaseName;
                _metricsEvents.RaiseOnUserAuth(login, true, _sessionId, null);
            }
            catch (Exception ex)
            {
                // The failure is journaled; if journaling also fails, both exceptions are thrown
                // together as an AggregateException.
                try
                {
                    await db.ServerStoragePool.UseJournalWriterAsync(async writer =>
                    {
                        await _userActionLogger.LogAuthenticationErrorAsync(_ipAddress, login, ex, DateTime.UtcNow, writer);
                    });
                }
                catch (Exception exception)
                {
                    throw new AggregateException(ex, exception);
                }
                finally
                {
                    // The failure event is raised whether or not journaling succeeded.
                    _metricsEvents.RaiseOnUserAuth(login, false, _sessionId, ex);
                }
               
                throw;
            }
            return db;
        }

        /// <summary>
        /// Builds a path from the unit up through its ancestors, joined with "/"; for example,
        /// "Design" under "Engineering" under "Head" gives "Design/Engineering/Head".
        /// </summary>
        private static string GetFullOrgUnitPath(IDatabase dataBase, INOrganisationUnit organizationUnit, string positionTitle)
        {
            if (organizationUnit != null && dataBase != null)
            {
                var fullPath = new List<string> { organizationUnit.Title };
                var parentId = organizationUnit.ParentId;

                // The walk stops at parent id -1 or 0, or at a parent missing from the database.
                while (parentId != -1 && parentId != 0)
                {
                    if (dataBase.OrganisationUnits.TryGetValue(parentId, out var parentOrg))
                    {
                        fullPath.Add(parentOrg.Title);
                        parentId = parentOrg.ParentId;
                    }
                    else
                        break;
                }
                positionTitle = string.Join("/", fullPath);
            }

            // With a null unit or database, the given title is returned unchanged.
            return positionTitle;
        }

        private string GetIpAddress()
        {
            if (_endPoint == null)
                return string.Empty;

            // Any loopback address, including the IPv6 one, is reported as the IPv4 loopback text.
            return IPAddress.IsLoopback(_endPoint.Address)
                ? IPAddress.Loopback.ToString()
                : _endPoint.Address.ToString();
        }

        internal static string GetLocalIPv4(NetworkInterfaceType type)
        {
            foreach (var i in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (i.NetworkInterfaceType == type && i.OperationalStatus == OperationalStatus.Up)

                {
                    var properties = i.GetIPProperties();

                    // Only interfaces with at least one gateway are considered; one without an
                    // IPv4 unicast address is skipped in favour of the next.
                    if (properties.GatewayAddresses.FirstOrDefault() != null)

                    {
                        foreach (var ip in properties.UnicastAddresses)

                        {
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                return ip.Address.ToString();
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }
    }
}
