/*
 * Keeps the authentication and licensing state for one client connection to the server. A security
 * context comes from a Kerberos token exchange, a bearer token or an OIDC browser flow, and is
 * then handed to the password login against a named database or to the server administrator login.
 * A successful database login sets Person and the database, and license consumption reads both, so
 * a login must come first. Each consumed license is tracked in UserSessions and released through
 * the license pool. DisposeAsync releases whatever is still tracked, logs an administrator out and
 * disposes the security context.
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
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Auth;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Security;
using Welletec.Pilot.Server.Session;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using Duende.IdentityModel.OidcClient.Results;
using IDatabase = Welletec.Pilot.Server.Core.IDatabase;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// One instance per connection session; its fields are mutated by the login, license and OIDC
    /// calls in sequence, with no locking around them.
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
        private readonly Guid _sessionId;
        /// <summary>
        /// Handed to every UserActionLogger this object creates, to filter which journal events are
        /// written.
        /// </summary>
        private readonly HashSet<EventKind> _ignoreUserActionsLogging;
        private readonly IPEndPoint _endPoint;
        private readonly bool _isClustered;
        private IDatabase _database;
        private string _databaseName;
        /// <summary>
        /// Empty until a login succeeds, then rebuilt by concatenating database text, database
        /// name, login and license type.
        /// </summary>
        private string _token = string.Empty;
        /// <summary>
        /// Created lazily by AcceptToken, AcceptBearerAsync or ProcessOidcLoginAsync, passed into
        /// user and administrator authentication, and disposed in DisposeAsync.
        /// </summary>
        private ISecurityContext _securityContext;
        private bool _isAdminAuthorized;
        private OidcClient _oidcClient;
        /// <summary>
        /// Written by PrepareOidcLoginAsync and required by ProcessOidcLoginAsync, which throws
        /// while it is still null.
        /// </summary>
        private AuthorizeState _state;
        /// <summary>
        /// The primary license; once non-null, the private ConsumeLicenseAsync(int?, SelfIdentity)
        /// returns the cached _licenseType instead of consuming again.
        /// </summary>
        private LicenseDataEx _licenseConsumed;
        private IUserActionLogger _userActionLogger;
        private int _licenseType;
        private readonly string _ipAddress;
        /// <summary>
        /// Computed once per process and stored in every UserSession; it holds an IPv4 address
        /// string or an empty string.
        /// </summary>
        private static readonly String HostName = GetLocalIPv4(NetworkInterfaceType.Ethernet);

        /// <summary>
        /// Each entry is one consumed license, keyed by a fresh random Guid; release finds entries
        /// by session id and license type, not by key.
        /// </summary>
        public ConcurrentDictionary<Guid, UserSession> UserSessions { get; } = new ConcurrentDictionary<Guid, UserSession>();

        public AuthenticationObject(IDatabaseProvider databaseProvider, IServerAdminManager adminManager, IWindowsAuth windowsAuth, 
            ILdapAuth ldapAuth, ILicenseConnectionPool licenseConnectionPool, IDatabaseLogicFactory databaseLogicFactory, 
            IMetricsEventsInvoker metricsEvents, IPEndPoint endPoint, Guid sessionId, HashSet<EventKind> ignoreUserActionsLogging, bool isClustered = false)
        {
            _databaseProvider = databaseProvider;
            _adminManager = adminManager;
            _windowsAuth = windowsAuth;
            _ldapAuth = ldapAuth;
            _licenseConnectionPool = licenseConnectionPool;
            _databaseLogicFactory = databaseLogicFactory;
            _metricsEvents = metricsEvents;
            _endPoint = endPoint;
            // Cached for journal entries written by the user action logger.
            _ipAddress = _endPoint.Address.ToString();
            _isClustered = isClustered;
            _sessionId = sessionId;
            _ignoreUserActionsLogging = ignoreUserActionsLogging;
        }

        public DPerson Person { get; private set; }

        public string DatabaseName => _databaseName;

        public Guid SessionId => _sessionId;

        /// <summary>
        /// An existing context is reused only when it is a Kerberos context; a bearer or OIDC
        /// context here is replaced by a new Kerberos one.
        /// </summary>
        public DAcceptTokenResult AcceptToken(byte[] clientToken)
        {
            PersistedInputValidator.Bytes(clientToken, ServerInputLimits.Current.MaxTokenLength, "clientToken");
            var context = _securityContext as IKerberosContext;
            if (context == null)
            {
                context = _windowsAuth.CreateKerberosContext();
                _securityContext = context;
            }
            // Once the handshake has completed, further calls return ContinueNeeded false with no
            // server token.
            if (context.IsAccepted)
                return new DAcceptTokenResult { ContinueNeeded = false };
            byte[] serverBytes;
            bool serverInProgress;
            // ContinueNeeded mirrors the context's in-progress flag, so the client keeps sending
            // tokens until it turns false.
            context.AcceptToken(clientToken, out serverBytes, out serverInProgress);
            return new DAcceptTokenResult { ServerToken = serverBytes, ContinueNeeded = serverInProgress };
        }

        public Task<DAcceptTokenResult> AcceptTokenAsync(byte[] clientToken)
        {
            return Task.FromResult(AcceptToken(clientToken));
        }

        /// <summary>
        /// With a context present, the bearer goes to it whatever its kind; without one, an OIDC
        /// context is built from the bearer, and a null or empty bearer leaves the state unchanged.
        /// </summary>
        public async Task AcceptBearerAsync(string bearerToken)
        {
            PersistedInputValidator.String(bearerToken, ServerInputLimits.Current.MaxTokenLength);
            if (_securityContext != null)
            {
                await _securityContext.AcceptBearerAsync(bearerToken, _adminManager);
            }
            else if (!string.IsNullOrEmpty(bearerToken))
            {
                _securityContext = await OidcSecurityContext.FromBearerAsync(bearerToken, _adminManager) as ISecurityContext;
            }
        }

        public void Login(string databaseName, string login, string protectedPassword, bool ignoredUseAnyValue, int licenseType)
        {
            // Blocks on the async login; the boolean argument is not passed on.
            LoginAsync(databaseName, login, protectedPassword, licenseType).GetAwaiter().GetResult();
        }

        public async Task LoginAsync(string databaseName, string login, string protectedPassword, int licenseType)
        {
            // Must run before consuming a license, because consumption reads Person and _database
            // that this call sets.
            _database = await LoginInternalAsync(databaseName, login, protectedPassword);
            await ConsumeLicenseAsync(licenseType, null);
            UserLogin = login;
            // For example, database text "DB", name "main", login "user1" and type 500 give
            // "DBmainuser1500".
            _token = _database?.ToString() + databaseName + login + licenseType;
        }

        public async Task LoginWithIdentityAsync(string databaseName, string login, string protectedPassword, int licenseType, SelfIdentity selfIdentity)
        {
            PersistedInputValidator.Validate(selfIdentity);
            _database = await LoginInternalAsync(databaseName, login, protectedPassword);
            await ConsumeLicenseAsync(licenseType, selfIdentity);
            UserLogin = login;
            _token = _database?.ToString() + databaseName + login + licenseType;
        }

        /// <summary>
        /// Lets the license pool choose the license type, then parses the pool's license XML only
        /// to report the licensed organisation name.
        /// </summary>
        public async Task<SessionInfo> LoginWithIdentityAsync(string databaseName, string login, string protectedPassword, SelfIdentity selfIdentity)
        {
            PersistedInputValidator.Validate(selfIdentity);
            _database = await LoginInternalAsync(databaseName, login, protectedPassword);
            var licenseType = await ConsumeLicenseAsync(null, selfIdentity);
            UserLogin = login;
            _token = _database?.ToString() + databaseName + login + licenseType;
            var licenseData = await _licenseConnectionPool.GetLicenseDataAsync();
            LicenseDataEx license;
            using (var stream = new MemoryStream(licenseData))
            {
                license = LicenseDataEx.FromXml(stream);
            }
            return new SessionInfo
            {
                LicenseType = licenseType,
                LicensedOrganisationName = license.LicenseData?.OrganizationInfo.ToString(),
                SessionId = _sessionId
            };
        }

        public void LoginServerAdministrator(string login, string protectedPassword, bool ignoredUseAnyValue)
        {
            LoginServerAdministratorAsync(login, protectedPassword).GetAwaiter().GetResult();
        }

        public async Task LoginServerAdministratorAsync(string login, string protectedPassword)
        {
            try
            {
                // Cleared first so that a failed attempt leaves the session unauthorized even if
                // an earlier attempt succeeded.
                _isAdminAuthorized = false;
                AuthenticationInputLimits.ValidateLogin(login);
                PersistedInputValidator.String(protectedPassword, ServerInputLimits.Current.MaxPasswordLength);
                await _adminManager.AuthAsync(login, protectedPassword.DecryptAes(), _securityContext, _endPoint);
                _isAdminAuthorized = true;
                UserLogin = login;
                _metricsEvents.RaiseOnAdministratorAuth(login, true, _sessionId);
            }
            catch (Exception ex)
            {
                // The failure event carries AuditText.Preview of the login rather than the raw
                // value; the original exception is rethrown.
                _metricsEvents.RaiseOnAdministratorAuth(AuditText.Preview(login), false, _sessionId, ex);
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

        public Task<byte[]> GetLicenseInformationAsync()
        {
            return _licenseConnectionPool.GetLicenseDataAsync();
        }

        /// <summary>
        /// Three outcomes: null when no primary license was consumed, a result flagged IsDamaged
        /// when license data is missing, otherwise the details.
        /// </summary>
        public Task<LicenseExternalData> GetConsumedLicenseInformationAsync()
        {
            if (_licenseConsumed == null)
            {
                return Task.FromResult<LicenseExternalData>(null);
            }

            if (_licenseConsumed?.LicenseData == null)
            {
                return Task.FromResult(new LicenseExternalData
                {
                    IsDamaged = true
                });
            }

            var org = _licenseConsumed.LicenseData.OrganizationInfo;
            var result = new LicenseExternalData
            {
                OrganizationInfo = new OrganizationInfo(org.Name, org.Inn, org.Address, org.ContactInfo),
                IsExpired = _licenseConsumed.IsExpired,
                NonCommercialUsage = _licenseConsumed.LicenseData.NonCommercialUsage,
                IsCorrupted = _licenseConsumed.IsCorrupted
            };
            // A license without a License record is reported as free, and ValidTo, IsTrial and
            // IsTemporary are left at their defaults.
            if (_licenseConsumed.LicenseData.License != null)
            {
                result.ValidTo = _licenseConsumed.LicenseData.License.ValidTo;
                result.IsFreeLicense = false;
                result.IsTrial = _licenseConsumed.LicenseData.License.IsTrial;
                result.IsTemporary = _licenseConsumed.LicenseData.License.IsTemporary;
            }
            else
            {
                result.IsFreeLicense = true;
            }

            return Task.FromResult(result);
        }

        public void ConsumeLicense(int licenseType)
        {
            ConsumeLicenseAsync(licenseType).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Values under 500 are rejected. The license is consumed as secondary, so _licenseConsumed
        /// is not replaced, and the call relies on an earlier login having set _database and
        /// Person.
        /// </summary>
        public async Task ConsumeLicenseAsync(int licenseType)
        {
            if (licenseType < 500)
            {
                throw new ServerLicenseException("Incorrect license type");
            }
            await ConsumeLicenseAsync(_database, licenseType, null, false);
        }

        public void ReleaseLicense(int licenseType)
        {
            ReleaseLicenseAsync(licenseType).GetAwaiter().GetResult();
        }

        public async Task ReleaseLicenseAsync(int licenseType)
        {
            if (licenseType < 500)
            {
                throw new ServerLicenseException("Incorrect license type");
            }
            await ReleaseLicenseCoreAsync(licenseType);
        }

        /// <summary>
        /// Releases only the first entry matching this session and type; with no match, or when the
        /// pool declines, it returns without events or journal entries.
        /// </summary>
        public async Task ReleaseLicenseCoreAsync(int licenseType)
        {
            var session = UserSessions.FirstOrDefault(s => s.Value.SessionId == _sessionId && s.Value.LicenseType == licenseType);
            if (session.Value == null)
            {
                return;
            }
            var isReleased = await _licenseConnectionPool.ReleaseAsync(session.Value, licenseType);
            if (!isReleased)
            {
                return;
            }
            var consumedCount = await _licenseConnectionPool.LicenseHolder.GetCurrentWorkplacesCountAsync(licenseType);
            // Reads Person.Login, so calling this before any login throws.
            _metricsEvents.RaiseLicenseReleased(Person.Login, SessionId, licenseType, consumedCount);
            if (_userActionLogger != null)
            {
                await _database.ServerStoragePool.UseJournalWriterAsync(
                    async (writer) => await _userActionLogger.LogLicenseReleasingAsync(_ipAddress, SessionId, licenseType, DateTime.UtcNow, consumedCount, Person, writer));
            }
            // Removal comes last, so if the journal write throws, the entry stays tracked.
            UserSessions.TryRemove(session.Key, out var userSession);
        }

        public DDatabaseInfo GetDatabaseInfo(string databaseName, string login, string protectedPassword, bool ignoredUseAnyValue)
        {
            return GetDatabaseInfoAsync(databaseName, login, protectedPassword).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Authenticates and reports database information without consuming a license.
        /// </summary>
        public async Task<DDatabaseInfo> GetDatabaseInfoAsync(string databaseName, string login, string protectedPassword)
        {
            _databaseName = databaseName;
            _database = await LoginInternalAsync(databaseName, login, protectedPassword);
            UserLogin = login;
            var logic = _databaseLogicFactory.Create(_database);
            var result = await logic.GetDatabaseInfoAsync();
            // The info object is returned with Person filled in from this login.
            result.Person = Person;
            return result;
        }

        /// <summary>
        /// Needs a configured OIDC server, then builds or reuses a client for this redirect. It
        /// stores the authorize state for ProcessOidcLoginAsync and returns the URL the browser
        /// must open.
        /// </summary>
        public async Task<string> PrepareOidcLoginAsync(string redirectUrl)
        {
            PersistedInputValidator.String(redirectUrl, ServerInputLimits.Current.MaxRedirectUrlLength);
            var serverSettings = _adminManager.GetOidcServer();
            if (serverSettings == null)
                throw new PilotServerException("OIDC Server is not configured");

            EnsureOidcClient(redirectUrl);

            var state = await _oidcClient.PrepareLoginAsync();
            _state = state;
            return _state.StartUrl;
        }

        public async Task<string> PrepareOidcLogoutAsync(string identityToken)
        {
            PersistedInputValidator.String(identityToken, ServerInputLimits.Current.MaxTokenLength);
            EnsureOidcClient();

            var request = new LogoutRequest();
            // The id token hint and hidden display mode are set only when an identity token is
            // given; otherwise a bare logout request is prepared.
            if (!string.IsNullOrEmpty(identityToken))
            {
                request.IdTokenHint = identityToken;
                request.BrowserDisplayMode = DisplayMode.Hidden;
            }

            return await _oidcClient.PrepareLogoutAsync(request);
        }

        public async Task<DOidcLoginResult> ProcessOidcLoginAsync(string data)
        {
            PersistedInputValidator.String(data, ServerInputLimits.Current.MaxTokenLength);
            if (_state == null)
                throw new PilotServerException("PrepareOidcLoginAsync is not called");
            // Called without a redirect, so it keeps the client built by PrepareOidcLoginAsync.
            EnsureOidcClient();

            var loginResult = await _oidcClient.ProcessResponseAsync(data, _state);
            // A failed response becomes an access-denied exception carrying the provider's error
            // text.
            if (loginResult.IsError)
                throw new PilotSecurityAccessDeniedException("OIDC login failed: " + loginResult.Error);

            // On success the session's security context becomes an OIDC context built from the new
            // access token, replacing any previous one.
            var context = await OidcSecurityContext.FromBearerAsync(loginResult.AccessToken, _adminManager);
            _securityContext = context;

            return new DOidcLoginResult
            {
                Login = context.Login,
                AccessToken = loginResult.AccessToken,
                RefreshToken = loginResult.RefreshToken,
                IdentityToken = loginResult.IdentityToken
            };
        }

        /// <summary>
        /// Refresh failures are reported through IsError rather than thrown.
        /// </summary>
        public async Task<DOidcRefreshTokenResult> RefreshTokenAsync(string refreshToken)
        {
            PersistedInputValidator.String(refreshToken, ServerInputLimits.Current.MaxTokenLength);
            EnsureOidcClient();

            var tokenResult = await _oidcClient.RefreshTokenAsync(refreshToken);
            return new DOidcRefreshTokenResult
            {
                IsError = tokenResult.IsError,
                AccessToken = tokenResult.AccessToken,
                RefreshToken = tokenResult.RefreshToken
            };
        }

        public Task<string> GetOidcAuthorityAsync()
        {
            var serverSettings = _adminManager.GetOidcServer();
            return Task.FromResult(serverSettings?.Authority);
        }

        private void EnsureOidcClient(string redirectUrl = null)
        {
            if (_oidcClient != null && (redirectUrl == null || _oidcClient.Options.RedirectUri == redirectUrl))
            {
                return;
            }

            var settings = _adminManager.GetOidcServer();
            if (settings == null)
                throw new PilotServerException("OIDC Server is not configured");

            var options = new OidcClientOptions
            {
                Authority = settings.Authority,
                ClientId = settings.ClientId,
                ClientSecret = settings.ClientSecret,
                Scope = settings.Scope,
                RedirectUri = redirectUrl,
                LoadProfile = false,
                Policy = { Discovery = { RequireHttps = Uri.TryCreate(settings.Authority, UriKind.Absolute, out var authorityUri) && authorityUri.Scheme == Uri.UriSchemeHttps } },
                DisablePushedAuthorization = settings.DisablePushedAuthorization,
            };

            _oidcClient = new OidcClient(options);
        }

        public async ValueTask DisposeAsync()
        {
            // An empty session id skips license release entirely. Each iteration releases the
            // first entry of that license type, so two entries of the same type are both released.
            // Enumerating a ConcurrentDictionary while entries are removed does not throw.
            if (_sessionId != Guid.Empty)
            {
                foreach (var session in UserSessions)
                {
                    await ReleaseLicenseCoreAsync(session.Value.LicenseType);
                }
            }
            // Logs the administrator out only after a successful LoginServerAdministratorAsync.
            if (_isAdminAuthorized)
                await _adminManager.LogoutAsync(UserLogin, _endPoint);
            _securityContext?.Dispose();
            _metricsEvents.RaiseSessionClosed(_sessionId);
        }

        /// <summary>
        /// Requires Person from a prior login. When no type is given, the pool derives it from the
        /// login, database and main position; an unknown position falls back to an empty
        /// organisation unit.
        /// </summary>
        private async Task<int> ConsumeLicenseAsync(IDatabase dataBase, int? licenseType, SelfIdentity selfIdentity, bool primaryLicense = true)
        {
            var position = Person.MainPosition();
            var userName = Person.Login;
            if (licenseType == null)
            {
                licenseType = await _licenseConnectionPool.GetProductLicenseTypeAsync(userName, dataBase, position);
            }

            if (!dataBase.OrganisationUnits.TryGetValue(position, out var organizationUnit))
            {
                organizationUnit = new DOrganisationUnit();
            }

            // The unit's own title is passed, so a unit with no known parents yields just its
            // title.
            var fullOrgUnitPath = GetFullOrgUnitPath(dataBase, organizationUnit, organizationUnit.Title);

            var userSession = new UserSession(_sessionId, licenseType.Value,
                dataBase.DatabaseId,
                HostName,
                GetIpAddress(),
                userName,
                fullOrgUnitPath,
                selfIdentity?.Id, Guid.Empty,
                Person.DisplayName);

            // The entry is added before the pool consumes, so it remains tracked even if
            // consumption throws.
            UserSessions.TryAdd(Guid.NewGuid(), userSession);
            
            try
            {
                var license = await _licenseConnectionPool.ConsumeAsync(userSession, dataBase, position);
                // Only the primary call stores the returned license; secondary consumption via
                // ConsumeLicenseAsync(int) leaves it unchanged.
                if (primaryLicense)
                {
                    _licenseConsumed = license;
                }
                var consumedCount = await _licenseConnectionPool.LicenseHolder.GetCurrentWorkplacesCountAsync(licenseType.Value);
                _metricsEvents.RaiseLicenseConsumed(Person.Login, SessionId, licenseType.Value, consumedCount);
                // A journal entry is written only when a logger exists and the pool returned a
                // license.
                if (_userActionLogger != null && license != null)
                {
                    await _database.ServerStoragePool.UseJournalWriterAsync(
                        async (writer) => await _userActionLogger.LogLicenseConsumingAsync(_ipAddress, SessionId, licenseType.Value,
                            DateTime.UtcNow, consumedCount, Person, writer));
                }
            }
            catch (Exception ex)
            {
                // The workplace count is re-read for the error event, then the exception is
                // rethrown unchanged.
                var consumedCount = await _licenseConnectionPool.LicenseHolder.GetCurrentWorkplacesCountAsync(licenseType.Value);
                _metricsEvents.RaiseLicenseConsumeError(Person.Login, SessionId, licenseType.Value, consumedCount, ex);
                throw;
            }

            return licenseType.Value;
        }

        /// <summary>
        /// Walks parent ids upward until the id is -1 or 0 or is not found, then joins titles
        /// child-first. Unit "Design" with parent "Engineering" whose parent id is 0 gives
        /// "Design/Engineering". A null unit or database returns positionTitle unchanged.
        /// </summary>
        private static string GetFullOrgUnitPath(IDatabase dataBase, INOrganisationUnit organizationUnit, string positionTitle)
        {
            if (organizationUnit != null && dataBase != null)
            {
                var structure = new List<string> { organizationUnit.Title };
                var parentId = organizationUnit.ParentId;
                while (true)
                {
                    if (parentId == -1 || parentId == 0 || !dataBase.OrganisationUnits.TryGetValue(parentId, out var parent))
                    {
                        break;
                    }
                    structure.Add(parent.Title);
                    parentId = parent.ParentId;
                }
                positionTitle = string.Join("/", structure);
            }
            return positionTitle;
        }

        private string GetIpAddress()
        {
            if (_endPoint == null)
            {
                return string.Empty;
            }
            return IPAddress.IsLoopback(_endPoint.Address) ? IPAddress.Loopback.ToString() : _endPoint.Address.ToString();
        }

        /// <summary>
        /// Takes the first interface of the given type that is up and has a gateway, and returns
        /// its first IPv4 unicast address. It returns an empty string when no interface qualifies.
        /// </summary>
        internal static string GetLocalIPv4(NetworkInterfaceType type)
        {
            foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == type && item.OperationalStatus == OperationalStatus.Up)
                {
                    var adapterProperties = item.GetIPProperties();
                    if (adapterProperties.GatewayAddresses.FirstOrDefault() != null)
                    {
                        foreach (var ip in adapterProperties.UnicastAddresses)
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

        private async Task<IDatabase> LoginInternalAsync(string databaseName, string login, string protectedPassword)
        {
            AuthenticationInputLimits.ValidateLogin(login);
            PersistedInputValidator.String(databaseName, ServerInputLimits.Current.MaxDatabaseNameLength);
            PersistedInputValidator.String(protectedPassword, ServerInputLimits.Current.MaxPasswordLength);
            // Set before the database lookup, so the name is recorded even when authentication
            // later fails.
            _databaseName = databaseName;
            var db = _databaseProvider.GetDatabase(databaseName);
            // если логин и база не поменялись - значит подключение установилось в рамках одной сессии - выходим из метода
            if (login == UserLogin && _database != null && ReferenceEquals(db, _database))
            {
                return db;
            }
            // The password is decrypted only when authentication actually runs.
            var password = protectedPassword.DecryptAes();
            // A new logger is bound to the looked-up database for each real authentication.
            _userActionLogger = new UserActionLogger(db, _ignoreUserActionsLogging);
            var logic = _databaseLogicFactory.Create(db);
            try
            {
                // The authentication mode is read from the admin manager on every attempt,
                // together with any security context set earlier.
                var r = await logic.AuthAsync(login, password, _ldapAuth, _windowsAuth, _securityContext, _endPoint, _adminManager.GetAuthenticationMode());
                // Person is replaced only on success; a failed attempt keeps the previous value.
                Person = r.Dto;
                _metricsEvents.RaiseOnUserAuth(login, true, _sessionId);
            }
            catch (Exception ex)
            {
                // The failure is journalled. If that write also throws, both exceptions surface
                // together in an AggregateException; otherwise the original is rethrown. The
                // failure event is raised in either case.
                try
                {
                    await db.ServerStoragePool.UseJournalWriterAsync(
                        async (writer) => await _userActionLogger.LogAuthenticationErrorAsync(_ipAddress, login, ex, DateTime.UtcNow, writer));
                }
                catch (Exception ex1)
                {
                    throw new AggregateException(ex, ex1);
                }
                finally
                {
                    _metricsEvents.RaiseOnUserAuth(login, false, _sessionId, ex);
                }
                throw;
            }

            return db;
        }

        private async Task<int> ConsumeLicenseAsync(int? licenseType, SelfIdentity selfIdentity)
        {
            // Repeated logins on one session return the first license type without consuming
            // again.
            if (_licenseConsumed != null)
            {
                return _licenseType;
            }

            if (_isClustered)
            {
                var flags = await _licenseConnectionPool.LicenseHolder.GetLicenseCodesAsync();
                // Requires at least one returned code to be 90 or 103; an empty code list also
                // fails, since All is true on an empty sequence.
                if (flags.All(x => x != 90 && x != 103))
                {
                    throw new Welletec.Pilot.JsonConverter.LicenseException("Pilot-ICE Enterprise or Pilot BIM license required to work with cluster mode");
                }
            }

            // Consumed as primary, so the result is stored and the next call short-circuits.
            licenseType = await ConsumeLicenseAsync(_database, licenseType, selfIdentity);
            _licenseType = licenseType.Value;
            return licenseType.Value;
        }

        void ICallbackWrapperListener.NotifyChangeset(PersonChangeset changeset)
        {
            // Reloads Person only for a newer changeset; with LastChange 40, changeset 42 reloads
            // and changeset 40 is skipped.
            if (Person.LastChange >= changeset.LastChangeId)
            {
                return;
            }

            Person = _database.People[Person.Id].Dto;
        }

        public IPEndPoint EndPoint => _endPoint;

        public string UserLogin { get; set; }

        public bool IsAdminAuthorized => _isAdminAuthorized;

        /// <summary>
        /// Looked up on every read, so an administrator removed after login gets an access-denied
        /// exception instead of stale rights.
        /// </summary>
        public AdminAccess AdminAccess
        {
            get
            {
                if (!_isAdminAuthorized)
                {
                    return AdminAccess.None;
                }

                var admin = _adminManager.GetAdministrator(UserLogin);
                if (admin == null)
                {
                    throw new PilotSecurityAccessDeniedException("The administrator " + UserLogin + " no longer exists");
                }
                return admin.Access;
            }
        }
    }
}
