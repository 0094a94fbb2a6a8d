/*
 * Serves the server's administration operations. It checks administrator sign-in by password,
 * Windows SID and allowed IP range, lists and edits administrators, and reads or writes the LDAP,
 * Active Directory attribute mapping and URL handler settings. Most reads and writes pass through
 * to the injected configuration stores, copying values between the server's internal types and the
 * DataClasses types. Each administrator change runs a fixed chain before the configuration is
 * written: field validation, then uniqueness of login, SID and UidDn, then the initiator's rights.
 * Sign-in, logout and administrator changes are written to the admin journal unless their event
 * kind is in the configured ignore list.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Auth;
using Welletec.Pilot.Server.Authentication;
using Welletec.Pilot.Server.Config;
using System.Linq;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.AdminJournal;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Common.Connection;
using UrlHandlerConfiguration = Welletec.Pilot.DataClasses.UrlHandlerConfiguration;
using LdapServer = Welletec.Pilot.DataClasses.LdapServer;

namespace Welletec.Pilot.Server
{
    internal class ServerAdminManager : IServerAdminManager
    {
        private readonly IServerAdminConfiguration _configuration;
        private readonly IDomainInfoProvider _domainInfoProvider;
        private readonly ILdapConfiguration _ldapConfiguration;
        private readonly IAdminJournal _adminJournal;
        private readonly ILdapAuth _ldapAuth;
        private readonly IWindowsAuth _windowsAuth;
        private readonly IUrlHandlerConfiguration _urlHandlerConfiguration;
        private readonly IADAttributesMappingManager _iadAttributesMappingManager;
        /// <summary>
        /// Created here rather than injected; only AuthAsync uses it, to test the caller's address
        /// against the administrator's AllowedIp.
        /// </summary>
        private readonly IpRangeParser _ipRangeParser = new IpRangeParser();

        /// <summary>
        /// Only configuration, domainInfoProvider and ldapAuth are checked and throw
        /// ArgumentNullException. The other five are stored as given, so a null one fails only when
        /// a method that uses it runs.
        /// </summary>
        public ServerAdminManager(IServerAdminConfiguration configuration, IDomainInfoProvider domainInfoProvider, ILdapAuth ldapAuth, IWindowsAuth windowsAuth, ILdapConfiguration ldapConfiguration, IADAttributesMappingManager iadAttributesMappingManager, IAdminJournal adminJournal, IUrlHandlerConfiguration urlHandlerConfiguration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _domainInfoProvider = domainInfoProvider ?? throw new ArgumentNullException(nameof(domainInfoProvider));
            _ldapAuth = ldapAuth ?? throw new ArgumentNullException(nameof(ldapAuth));
            _windowsAuth = windowsAuth;       
            _urlHandlerConfiguration = urlHandlerConfiguration;
            _ldapConfiguration = ldapConfiguration;
            _iadAttributesMappingManager = iadAttributesMappingManager;
            _adminJournal = adminJournal;
            // The validator is built once, from the OIDC server the configuration returns at
            // construction time; TokenValidator has no setter.
            var oidcServer = GetOidcServer();
            TokenValidator = new TokenValidator(oidcServer);
        }
        

        public IEnumerable<DServerAdministrator> GetServerAdministrators()
        {
            // Each stored administrator is copied into a new DServerAdministrator and the result
            // is materialized with ToList. DeleteAdministrator relies on this list for its count
            // and Id lookup.
            return _configuration.GetServerAdministrators().Select(administrator => new DServerAdministrator
            {
                Login = administrator.Login,
                DisplayName = administrator.DisplayName,
                Sid = administrator.Sid,
                UidDn = administrator.UidDn,
                Id = administrator.Id,
                Email = administrator.Email,
                Phone = administrator.Phone,
                AllowedIp = administrator.AllowedIp,
                Access = administrator.Access
            }).ToList();
        }

        public IAdministrator GetAdministrator(string login)
        {
            // Callers in this class treat a null result as an unknown login.
            return _configuration.GetAdministrator(login);
        }

        /// <summary>
        /// The import session's root check: the administrator's password (AES-protected, as the
        /// clients send it) checked as AuthAsync checks it. The import session gives no address,
        /// so the allowed IP range is not checked here.
        /// </summary>
        public bool Authorize(string login, string protectedPassword)
        {
            var admin = _configuration.GetAdministrator(login);
            // An unknown login is refused without trying any credential check.
            if (admin == null)
                return false;
            try
            {
                // The password is decrypted before checking, and no security context is passed.
                // Success is simply the absence of InvalidCredentialsException; any other
                // exception, for example from decryption, propagates to the caller. The async
                // check is waited on synchronously.
                AuthMethods.AuthAsync(admin, AesEx.DecryptAes(protectedPassword), null, _ldapAuth, _windowsAuth, new ServerAdministratorPasswordValidator(), _configuration.GetAuthenticationMode()).GetAwaiter().GetResult();
                return true;
            }
            catch (InvalidCredentialsException)
            {
                return false;
            }
        }

        /// <summary>
        /// The SID Windows authentication gave must be an administrator's, with AD sign-in allowed.
        /// </summary>
        public bool WinAuthorize(string sid)
        {
            // All three conditions must hold: a non-empty SID, the Ad flag set in the
            // authentication mode, and a case-insensitive SID match. The mode is tested as a flag,
            // so a mode that combines Ad with other flags still passes.
            return !string.IsNullOrEmpty(sid)
                   && (_configuration.GetAuthenticationMode() & AuthenticationMode.Ad) == AuthenticationMode.Ad
                   && _configuration.GetServerAdministrators().Any(a => string.Equals(a.Sid, sid, StringComparison.OrdinalIgnoreCase));
        }

        
        /// <summary>
        /// The order is lookup, then IP range, then credentials, then the journal entry. Any
        /// exception thrown inside the try is journaled as a failed login with its message and then
        /// rethrown. That covers an unknown login, a refused address, bad credentials, or a failure
        /// writing the login event.
        /// </summary>
        public async Task AuthAsync(string login, string password, ISecurityContext securityContext, IPEndPoint ipEndPoint)
        {
            try
            {
                var admin = _configuration.GetAdministrator(login);
                if (admin == null)
                    throw new InvalidCredentialsException("The user name or password is incorrect");

                var validator = new ServerAdministratorPasswordValidator();
                // The address is tested before the password, so a caller outside the allowed range
                // is refused without any credential check.
                if (!_ipRangeParser.ValidateIpAddress(ipEndPoint.Address, admin.AllowedIp))
                    throw new ClientAddressNotAllowedException("Admin endpoint is out of allowed IP range");

                await AuthMethods.AuthAsync(admin, password, securityContext, _ldapAuth, _windowsAuth, validator, _configuration.GetAuthenticationMode());

                // The Login event is recorded only after AuthMethods.AuthAsync returns without
                // throwing.
                if (!_configuration.GetIgnoreAdminEvents().Contains(AdminEventKind.Login))
                    await _adminJournal.LogEventAsync(AdminEventKind.Login, login, ipEndPoint.ToString(), DateTime.UtcNow);
            }
            catch (Exception e)
            {
                // The failure entry carries the exception message, so the journal shows which of
                // the checks above refused the sign-in.
                if (!_configuration.GetIgnoreAdminEvents().Contains(AdminEventKind.FailedLogin))
                    await _adminJournal.LogFailedLoginAsync(login, ipEndPoint.ToString(), DateTime.UtcNow, e.Message);
                throw;
            }
        }      

        public IEnumerable<string> GetDomains()
        {
            return _domainInfoProvider.GetDomains();
        }

        public IEnumerable<AdUser> GetAdUsers(string domainName, string searchRequest)
        {
            return _domainInfoProvider.GetAdUsers(domainName, searchRequest);
        }

        public AdUser GetAdUser(string sid, string domainName)
        {
            // Returns null when the provider finds no such user; otherwise only five fields are
            // copied, with the account name going to Name.
            var domainUser = _domainInfoProvider.GetAdUser(sid, domainName);

            if (domainUser != null)
                return new AdUser()
                {
                    FullName = domainUser.FullName,
                    DisplayName = domainUser.DisplayName,
                    Name = domainUser.AccountName,
                    Sid = domainUser.Sid,
                    Email = domainUser.Email
                };
            else
                return null;
        }

        public Task<IEnumerable<LdapUser>> GetLdapUsersAsync(string searchRequest)
        {
            return _domainInfoProvider.GetLdapUsersAsync(searchRequest);
        }

        public Task<LdapUser> GetLdapUserAsync(string userUid)
        {
            return _domainInfoProvider.GetLdapUserAsync(userUid);
        }
        
        public UrlHandlerConfiguration GetUrlHandlerConfiguration()
        {
            // Builds a new configuration holding each handler's name and URI; when no handlers are
            // configured, the list stays empty.
            var config = new UrlHandlerConfiguration();
            foreach (var urlHandler in _urlHandlerConfiguration.GetUrlHandlers())
                config.UrlHandlers.Add(new DataClasses.UrlHandler
                {
                    Name = urlHandler.Name,
                    Uri = urlHandler.Uri
                });
            return config;
        }

        public void SetUrlHandlerConfiguration(UrlHandlerConfiguration config)
        {
            // The whole handler list is replaced by the one given; config.UrlHandlers must be
            // non-null for the Select.
            var configParameters = new UrlHandlerServiceParameters
            {
                UrlHandlers = config.UrlHandlers.Select(x => new Server.Core.UrlHandler
                {
                    Name = x.Name,
                    Uri = x.Uri
                }).ToList()
            };

            _urlHandlerConfiguration.SetUrlHandlerParameters(configParameters);
        }

        public void SetLdapServer(string url, bool enableSsl, string sslThumbprint, bool useVlv, string username, string password,
            LdapParameters ldapParameters)
        {
            _ldapConfiguration.SetLdapServer(url, enableSsl, sslThumbprint, useVlv, username, password, ldapParameters);
        }

        public LdapServer GetLdapServer()
        {
            // The stored server and its Parameters must be non-null. The result takes Login from
            // UserId and carries no password, so the stored password is never returned by this
            // read.
            var ldapServer = _ldapConfiguration.GetLdapServer();
            return new LdapServer()
            {
                Url = ldapServer.Url,
                Login = ldapServer.UserId,
                EnableSsl = ldapServer.EnableSsl,
                SslThumbprint = ldapServer.SslThumbprint,
                UseVlv = ldapServer.UseVlv,
                LdapParameters = new LdapParameters
                {
                    Login = ldapServer.Parameters.Login,
                    FullName = ldapServer.Parameters.FullName,
                    DisplayName = ldapServer.Parameters.DisplayName,
                    Position = ldapServer.Parameters.Position,
                    Mail = ldapServer.Parameters.Mail,
                    Phone = ldapServer.Parameters.Phone,
                    AccountLock = ldapServer.Parameters.AccountLock,
                    Scope = ldapServer.Parameters.Scope,
                    Filter = ldapServer.Parameters.Filter,
                    DistinguishedName = ldapServer.Parameters.DistinguishedName,
                    MaxSearchResults = ldapServer.Parameters.MaxSearchResults
                }
            };
        }

        public void SetActiveDirectoryAttributesMapping(ActiveDirectoryAttributesMapping activeDirectoryAttributesMapping)
        {
            // AccountLock on the transfer type maps to AccountControl in the stored mapping;
            // GetActiveDirectoryAttributesMapping maps it back the same way.
            _iadAttributesMappingManager.SetADAttributesMapping(new ADAttributesMapping
            {
                FullName = activeDirectoryAttributesMapping.FullName,
                DisplayName = activeDirectoryAttributesMapping.DisplayName,
                AccountName = activeDirectoryAttributesMapping.AccountName,
                DistinguishedName = activeDirectoryAttributesMapping.DistinguishedName,
                Mail = activeDirectoryAttributesMapping.Mail,
                Phone = activeDirectoryAttributesMapping.Phone,
                AccountControl = activeDirectoryAttributesMapping.AccountLock
            });
        }

        public ActiveDirectoryAttributesMapping GetActiveDirectoryAttributesMapping()
        {
            var mapping = _iadAttributesMappingManager.GetADAttributesMapping();
            return new ActiveDirectoryAttributesMapping
            {
                AccountName = mapping.AccountName,
                FullName = mapping.FullName,
                DisplayName = mapping.DisplayName,
                DistinguishedName = mapping.DistinguishedName,
                Mail = mapping.Mail,
                Phone = mapping.Phone,
                AccountLock = mapping.AccountControl
            };
        }

        public IOidcServer GetOidcServer()
        {
            return _configuration.GetOidcServer();
        }

        public ITokenValidator TokenValidator { get; }
        
        /// <summary>
        /// Only journals the logout, subject to the ignore list; no session or token state is
        /// touched here.
        /// </summary>
        public async Task LogoutAsync(string userName, IPEndPoint ipEndPoint)
        {
            if (!_configuration.GetIgnoreAdminEvents().Contains(AdminEventKind.Logout))
                await _adminJournal.LogEventAsync(AdminEventKind.Logout, userName, ipEndPoint.ToString(), DateTime.UtcNow);
        }


        /// <summary>
        /// A pass-through; the journal interprets the filters and the paging by fromId and count.
        /// </summary>
        public Task<List<DAdminAction>> GetAdminActionsAsync(string userName, string ip, DateTime? startDate, DateTime? endDate, AdminEventKind[] eventKinds, ulong? fromId, int count)
        {
            return _adminJournal.GetAdminActionsAsync(userName, ip, startDate, endDate, eventKinds, fromId, count);
        }

        public AuthenticationMode GetAuthenticationMode()
        {
            return _configuration.GetAuthenticationMode();
        }

        public void DeleteAdministrator(DServerAdministrator admin, string initiator, IPEndPoint ip)
        {
            // The one-administrator guard runs before the Id lookup. A request with an unknown Id
            // is therefore still refused when a single administrator exists, and is otherwise
            // ignored silently.
            var admins = GetServerAdministrators().ToList();
            if (admins.Count() == 1)
                throw new PilotServerException("Cannot delete last server administrator");

            var toDelete = admins.FirstOrDefault(x => x.Id == admin.Id);
            if (toDelete == null)
                return;

            // Looked up again as IAdministrator because the rights checks need the stored access,
            // not the copy.
            var existedAdmin = ExistedAdmin(admin);
            EnsureCanModify(existedAdmin, initiator);
            // AccessNone stands for "after removal". The check passes only if some other
            // administrator holds ManageAdministrators. Example: A has it and B does not; deleting
            // A finds no other manager and throws, so nothing is deleted.
            EnsureAdministratorsRemainManageable(existedAdmin, AdminAccess.None);

            _configuration.DeleteAdministrator(admin.Id);
            
            if (!_configuration.GetIgnoreAdminEvents().Contains(AdminEventKind.AdminRemoved))
            {
                // The journal entry uses toDelete, the stored name and login, rather than the
                // values in the admin argument.
                _adminJournal.LogAdminDeletedAsync(initiator, ip.ToString(), DateTime.UtcNow,
                new DAdminChangedAdditional
                {
                    DisplayName = toDelete.DisplayName,
                    UserName = toDelete.Login
                }).GetAwaiter().GetResult();
            }
        }

        public void CreateAdministrator(DServerAdministrator admin, string password, string creatorUserName, IPEndPoint creatorIp)
        {
            // Checks run in this order, and the first failure throws before anything is written:
            // required fields, unique login, unique SID if given, unique UidDn if given, unique
            // Id, then the creator's rights.
            ValidateAdministrator(admin);

            if (_configuration.GetServerAdministrators().Any(a => a.Login.Equals(admin.Login, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator with the same login already exists");

            // SID and UidDn are compared case-insensitively and only when both sides are
            // non-empty, so several administrators may have no SID or no UidDn.
            if (!string.IsNullOrEmpty(admin.Sid) && _configuration.GetServerAdministrators().Any(a => !string.IsNullOrEmpty(a.Sid) && a.Sid.Equals(admin.Sid, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator with the same SID already exists");

            if (!string.IsNullOrEmpty(admin.UidDn) && _configuration.GetServerAdministrators().Any(a => !string.IsNullOrEmpty(a.UidDn) && a.UidDn.Equals(admin.UidDn, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator with the same UidDN already exists");

            if (ExistedAdmin(admin) != null)
                throw new PilotServerException("Administrator with the same Id already exists");

            // The creator must be a known administrator whose own rights include every right being
            // granted.
            EnsureCanGrant(admin.Access, creatorUserName);

            _configuration.CreateAdministrator(admin.Id, admin.Login, admin.DisplayName, admin.Sid, admin.UidDn, admin.Email, admin.Phone, admin.AllowedIp, password, admin.Access);

            // When AdminAdded is ignored, the method returns after the write with no journal
            // entry.
            if (_configuration.GetIgnoreAdminEvents().Contains(AdminEventKind.AdminAdded))
                return;

            _adminJournal.LogAdminAddedAsync(
                    creatorUserName, creatorIp.ToString(), DateTime.UtcNow,
                    new DAdminChangedAdditional
                    {
                        DisplayName = admin.DisplayName,
                        UserName = admin.Login
                    })
                .GetAwaiter().GetResult();
        }

        public void UpdateAdministrator(DServerAdministrator admin, string password, string creatorUserName, IPEndPoint creatorIp)
        {
            ValidateAdministrator(admin);

            // A SID or UidDn in the request must already belong to some administrator, with any
            // Id. An update can keep or move an existing value but cannot introduce a new one.
            if (!string.IsNullOrEmpty(admin.Sid) && !_configuration.GetServerAdministrators().Any(a => string.Equals(a.Sid, admin.Sid, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator not found");

            if (!string.IsNullOrEmpty(admin.UidDn) && !_configuration.GetServerAdministrators().Any(a => string.Equals(a.UidDn, admin.UidDn, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator not found");

            // Uniqueness is checked against the others only (a.Id != admin.Id), so keeping one's
            // own login, SID or UidDn is allowed.
            if (_configuration.GetServerAdministrators().Any(a => a.Id != admin.Id && string.Equals(a.Login, admin.Login, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator with the same login already exists");

            if (!string.IsNullOrEmpty(admin.Sid) && _configuration.GetServerAdministrators().Any(a => a.Id != admin.Id && string.Equals(a.Sid, admin.Sid, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator with the same SID already exists");

            if (!string.IsNullOrEmpty(admin.UidDn) && _configuration.GetServerAdministrators().Any(a => a.Id != admin.Id && string.Equals(a.UidDn, admin.UidDn, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator with the same UidDN already exists");

            var existedAdmin = ExistedAdmin(admin);           
            if (existedAdmin == null)
                throw new PilotServerException("Administrator not found");
            // Everyone may edit their own record; editing another requires that the other's rights
            // are a subset of the initiator's.
            EnsureCanModify(existedAdmin, creatorUserName);

            // The rights checks run only when the normalized requested access differs from the
            // stored one. Otherwise an edit of names, contacts, IP range or password passes
            // without them.
            if (admin.Access.Normalize() != existedAdmin.Access)
            {
                // Self is decided here by login, while EnsureCanModify decides it by Id.
                if (IsSelf(existedAdmin, creatorUserName))
                    throw new AdminAccessDeniedException("Administrators cannot change their own access rights");
                EnsureCanGrant(admin.Access, creatorUserName);
                // Example: if B is the only administrator with ManageAdministrators and the update
                // drops it, no other manager remains and the update throws.
                EnsureAdministratorsRemainManageable(existedAdmin, admin.Access);
            }

            // Captured before the write so the journal entry can show both the old and the new
            // name and login.
            var oldDisplayName = existedAdmin.DisplayName;
            var oldUserName = existedAdmin.Login;            

            // Login, SID, UidDn, IP range, password and access are all written in one call after
            // every check has passed.
            _configuration.UpdateAdministrator(admin.Id, admin.Login, admin.DisplayName, admin.Sid, admin.UidDn, admin.Email, admin.Phone, admin.AllowedIp, password, admin.Access);
            if (!_configuration.GetIgnoreAdminEvents().Contains(AdminEventKind.AdminChanged))
            {
                _adminJournal.LogAdminChangedAsync(
                        creatorUserName, creatorIp.ToString(), DateTime.UtcNow,
                        new DAdminChangedAdditional
                        {
                            DisplayName = admin.DisplayName,
                            UserName = admin.Login,
                            OldDisplayName = oldDisplayName,
                            OldUserName = oldUserName
                        })
                    .GetAwaiter().GetResult();
            }            
        }

        private void EnsureCanGrant(AdminAccess access, string initiatorLogin)
        {
            var initiator = GetInitiator(initiatorLogin);
            // Example: an initiator holding rights {A, B} may grant {A} or {A, B}, but not {A, C}.
            if (!access.Normalize().IsSubsetOf(initiator.Access))
                throw new AdminAccessDeniedException("Cannot grant access rights beyond your own");
        }

        private void EnsureCanModify(IAdministrator target, string initiatorLogin)
        {
            var initiator = GetInitiator(initiatorLogin);
            // Modifying oneself is always allowed by this check; self-changes to access are
            // refused separately in UpdateAdministrator.
            if (target.Id == initiator.Id)
                return;
            // An administrator with exactly the initiator's rights counts as a subset and may be
            // modified.
            if (!target.Access.IsSubsetOf(initiator.Access))
                throw new AdminAccessDeniedException("Cannot modify an administrator whose access rights exceed your own");
        }

        private void EnsureAdministratorsRemainManageable(IAdministrator target, AdminAccess newAccess)
        {
            // Only a change that removes ManageAdministrators needs the check. It runs even if the
            // target never held that right, and requires another administrator, by Id, who holds
            // it.
            if (newAccess.Has(AdminAccess.ManageAdministrators))
                return;

            var remainingManagers = _configuration.GetServerAdministrators()
                .Any(a => a.Id != target.Id && a.Access.Has(AdminAccess.ManageAdministrators));
            if (!remainingManagers)
                throw new PilotServerException("At least one administrator must be able to manage administrators");
        }

        private bool IsSelf(IAdministrator target, string initiatorLogin)
        {
            return target.Login.Equals(initiatorLogin, StringComparison.InvariantCultureIgnoreCase);
        }

        private IAdministrator GetInitiator(string initiatorLogin)
        {
            var initiator = _configuration.GetAdministrator(initiatorLogin);
            // An unknown initiator is refused with an access error rather than a not-found error.
            if (initiator == null)
                throw new AdminAccessDeniedException("The administrator performing the operation is unknown");
            return initiator;
        }

        private IAdministrator ExistedAdmin(DServerAdministrator administrator)
        {
            // Matches by Id only and returns null when none matches.
            return _configuration.GetServerAdministrators().FirstOrDefault(a => a.Id == administrator.Id);
        }

        private void ValidateAdministrator(DServerAdministrator admin)
        {
            // An empty Guid is refused because Ids are used to find, delete and de-duplicate
            // administrators.
            if (admin.Id.Equals(Guid.Empty))
                throw new PilotServerException("Administrator Id not set");

            if (string.IsNullOrEmpty(admin.Login))
                throw new PilotServerException("Administrator login not set");

            // A login containing a backslash or slash is accepted only when a SID is given.
            if (string.IsNullOrEmpty(admin.Sid) && (admin.Login.Contains("\\") || admin.Login.Contains("/")))
                throw new PilotServerException("Illegal characters in login");
        }
    }
}
