/*
 * Manages server administrator accounts and related server settings. It converts between the
 * configuration store's records and the transport data classes, and hands directory, LDAP, URL
 * handler and journal work to injected services. Authentication checks the caller's address
 * against the administrator's allowed range before any credential check, then journals the
 * outcome. Create, update and delete run shape and uniqueness checks, then rights checks through
 * the private Ensure helpers, which look up the initiator by login. Only after that do they write
 * to configuration and then to the admin journal. Each journal write is skipped when its event
 * kind is in the configured ignore list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.AdminJournal;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Auth;

namespace Welletec.Pilot.Server
{
    class ServerAdminManager : IServerAdminManager
    {
        readonly IServerAdminConfiguration _configuration;
        readonly IDomainInfoProvider _domainInfoProvider;
        readonly ILdapConfiguration _ldapConfiguration;
        readonly IAdminJournal _adminJournal;
        readonly ILdapAuth _ldapAuth;
        readonly IWindowsAuth _windowsAuth;
        readonly IUrlHandlerConfiguration _urlHandlerConfiguration;
        readonly IADAttributesMappingManager _iadAttributesMappingManager;
        /// <summary>
        /// The parser is created per manager instead of being injected; its only use here is the
        /// address check in AuthAsync.
        /// </summary>
        readonly IpRangeParser _ipRangeParser = new IpRangeParser();
        public ServerAdminManager(IServerAdminConfiguration configuration, IDomainInfoProvider domainInfoProvider,
            ILdapAuth ldapAuth, IWindowsAuth windowsAuth, ILdapConfiguration ldapConfiguration,
            IADAttributesMappingManager iadAttributesMappingManager, IAdminJournal adminJournal,
            IUrlHandlerConfiguration urlHandlerConfiguration)
        {
            // Only configuration, the domain provider and LDAP auth are rejected when null; the
            // other services are stored as given.
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _domainInfoProvider = domainInfoProvider ?? throw new ArgumentNullException(nameof(domainInfoProvider));
            _ldapAuth = ldapAuth ?? throw new ArgumentNullException(nameof(ldapAuth)); ;
            _windowsAuth = windowsAuth;
            _urlHandlerConfiguration = urlHandlerConfiguration;
            _ldapConfiguration = ldapConfiguration;
            _iadAttributesMappingManager = iadAttributesMappingManager;
            _adminJournal = adminJournal;

            // This must run after _configuration is assigned, because GetOidcServer reads it; the
            // validator is built once from the OIDC server returned at construction time.
            var oidc = GetOidcServer();
            TokenValidator = new TokenValidator(oidc);
        }

        #region IServerAdminManager impl

        public IEnumerable<DServerAdministrator> GetServerAdministrators()
        {
            // Copies each configured record into a new DServerAdministrator and materializes the
            // list, so callers receive detached objects. DeleteAdministrator uses this snapshot to
            // count and find administrators.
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
                Access = administrator.Access,
            }).ToList();
        }

        public IAdministrator GetAdministrator(string login)
        {
            // AuthAsync and GetInitiator treat a null result from this lookup as an unknown login.
            return _configuration.GetAdministrator(login);
        }

        public async Task AuthAsync(string login, string password, ISecurityContext securityContext, IPEndPoint ipEndPoint)
        {
            // Any exception raised inside the try, including a rejected address, bad credentials
            // or a failed Login journal write, is recorded as a failed login unless that kind is
            // ignored, and is then rethrown unchanged.
            try
            {
                var admin = _configuration.GetAdministrator(login);
                // An unknown login gets the same message as a wrong password, so the response does
                // not reveal which one was wrong.
                if (admin == null)
                {
                    throw new InvalidCredentialsException("The user name or password is incorrect");
                }

                var adminPasswordValidator = new ServerAdministratorPasswordValidator();
                // The address check comes before credential verification, so a password is never
                // checked from an address outside AllowedIp.
                if (!_ipRangeParser.ValidateIpAddress(ipEndPoint.Address, admin.AllowedIp))
                    throw new ClientAddressNotAllowedException($"Admin endpoint is out of allowed IP range");

                // Credentials are verified by the shared AuthMethods helper according to the
                // configured authentication mode, using the LDAP and Windows authenticators and a
                // fresh password validator.
                await AuthMethods.AuthAsync(admin, password, securityContext, _ldapAuth, _windowsAuth, adminPasswordValidator, _configuration.GetAuthenticationMode());

                // A successful login is journaled only when Login is absent from the ignore list.
                if (_configuration.GetIgnoreAdminEvents().Contains(AdminEventKind.Login))
                    return;
                await _adminJournal.LogEventAsync(AdminEventKind.Login, login, ipEndPoint.ToString(), DateTime.UtcNow);
            }
            catch (Exception exc)
            {
                if (!_configuration.GetIgnoreAdminEvents().Contains(AdminEventKind.FailedLogin))
                    await _adminJournal.LogFailedLoginAsync(login, ipEndPoint.ToString(), DateTime.UtcNow, exc.Message);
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
            // Maps the provider's user into a new AdUser, with AccountName becoming Name; a null
            // from the provider yields null.
            var user = _domainInfoProvider.GetAdUser(sid, domainName);
            if (user != null)
                return new AdUser()
                {
                    FullName = user.FullName,
                    DisplayName = user.DisplayName,
                    Name = user.AccountName,
                    Sid = user.Sid,
                    Email = user.Email
                };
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
            // Builds a new configuration holding one data-class handler per stored handler,
            // copying only Name and Uri.
            var parameters = _urlHandlerConfiguration.GetUrlHandlers();
            var result = new UrlHandlerConfiguration();
            foreach (var item in parameters)
            {
                result.UrlHandlers.Add(new DataClasses.UrlHandler()
                {
                    Name = item.Name,
                    Uri = item.Uri
                });
            }
            return result;
        }

        public void SetUrlHandlerConfiguration(UrlHandlerConfiguration config)
        {
            // Each incoming handler is converted to the core type and the whole list is passed in
            // one call; config and its UrlHandlers must be non-null.
            var urlHandlerParameters = new UrlHandlerServiceParameters()
            {
                UrlHandlers = config.UrlHandlers.Select(x => new Core.UrlHandler() { Name = x.Name, Uri = x.Uri }).ToList()
            };
            _urlHandlerConfiguration.SetUrlHandlerParameters(urlHandlerParameters);
        }

        public void SetLdapServer(string url, bool enableSsl, string sslThumbprint, bool useVlv, string username, string password, LdapParameters ldapParameters)
        {
            _ldapConfiguration.SetLdapServer(url, enableSsl, sslThumbprint, useVlv, username, password, ldapParameters);
        }

        public LdapServer GetLdapServer()
        {
            // The result maps UserId to Login and copies the attribute parameters but carries no
            // password; ldapServer and its Parameters must be non-null.
            var ldapServer = _ldapConfiguration.GetLdapServer();
            return new LdapServer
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
            // The transport field AccountLock maps to the core AccountControl;
            // GetActiveDirectoryAttributesMapping applies the reverse mapping.
            _iadAttributesMappingManager.SetADAttributesMapping(new Server.Core.ADAttributesMapping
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
            var existingMapping = _iadAttributesMappingManager.GetADAttributesMapping();
            return new ActiveDirectoryAttributesMapping
            {
                AccountName = existingMapping.AccountName,
                FullName = existingMapping.FullName,
                DisplayName = existingMapping.DisplayName,
                DistinguishedName = existingMapping.DistinguishedName,
                Mail = existingMapping.Mail,
                Phone = existingMapping.Phone,
                AccountLock = existingMapping.AccountControl,
            };
        }

        public IOidcServer GetOidcServer()
        {
            return _configuration.GetOidcServer();
        }

        /// <summary>
        /// Set once in the constructor and never replaced.
        /// </summary>
        public ITokenValidator TokenValidator { get; }

        public async Task LogoutAsync(string userName, IPEndPoint ipEndPoint)
        {
            // Logout only writes a journal event; when Logout is ignored this method does nothing.
            if (_configuration.GetIgnoreAdminEvents().Contains(AdminEventKind.Logout))
                return;
            await _adminJournal.LogEventAsync(AdminEventKind.Logout, userName, ipEndPoint.ToString(), DateTime.UtcNow);
        }

        public Task<List<DAdminAction>> GetAdminActionsAsync(string userName, string ip, DateTime? startDate, DateTime? endDate, AdminEventKind[] eventKinds, ulong? fromId, int count)
        {
            // Filters are passed through unchanged; interpreting null dates, a null fromId and the
            // count is left to the journal.
            return _adminJournal.GetAdminActionsAsync(userName, ip, startDate, endDate, eventKinds, fromId, count);
        }

        public AuthenticationMode GetAuthenticationMode()
        {
            return _configuration.GetAuthenticationMode();
        }

        public void DeleteAdministrator(DServerAdministrator admin, string initiator, IPEndPoint ip)
        {
            // All administrators are counted first, so the last remaining one can never be
            // deleted, even by itself.
            var allAdmins = GetServerAdministrators().ToList();
            if (allAdmins.Count() == 1)
                throw new PilotServerException("Cannot delete last server administrator");
            var toDeleteDto = allAdmins.FirstOrDefault(x => x.Id == admin.Id);
            // An Id that matches no administrator returns silently, with no rights check and no
            // journal entry.
            if (toDeleteDto == null) return;

            var toDelete = ExistedAdmin(admin);
            // The initiator may delete itself, or any administrator whose access IsSubsetOf its
            // own.
            EnsureCanModify(toDelete, initiator);
            // AdminAccess.None models the target having no rights after deletion, so another
            // administrator must still hold Administrators access; for example, if A is the only
            // holder, deleting A throws.
            EnsureAdministratorsRemainManageable(toDelete, AdminAccess.None);

            _configuration.DeleteAdministrator(admin.Id);

            // The entry uses the stored login and display name, not those in the request, and is
            // awaited synchronously after the deletion has already been written.
            if (!_configuration.GetIgnoreAdminEvents().Contains(AdminEventKind.AdminDeleted))
                _adminJournal.LogAdminDeletedAsync(initiator, ip.ToString(), DateTime.UtcNow,
                        new DAdminChangedAdditional { DisplayName = toDeleteDto.DisplayName, UserName = toDeleteDto.Login })
                    .GetAwaiter().GetResult();
        }

        public void CreateAdministrator(DServerAdministrator admin, string password, string creatorUserName, IPEndPoint creatorIp)
        {
            // Shape checks run before any lookup, so an empty Id or login fails first.
            ValidateAdministrator(admin);

            // Login uniqueness ignores case, so an existing "Admin" blocks a new "admin".
            if (_configuration.GetServerAdministrators().Any(a => a.Login.Equals(admin.Login, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator with the same login already exists");

            // The Sid and UidDn checks apply only when the new administrator has a value; existing
            // records without one never collide.
            if (!string.IsNullOrEmpty(admin.Sid) && _configuration.GetServerAdministrators()
                .Any(a => !string.IsNullOrEmpty(a.Sid) && a.Sid.Equals(admin.Sid, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator with the same SID already exists");

            if (!string.IsNullOrEmpty(admin.UidDn) && _configuration.GetServerAdministrators()
                .Any(a => !string.IsNullOrEmpty(a.UidDn) && a.UidDn.Equals(admin.UidDn, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator with the same UidDN already exists");

            // The Id check runs after the login, Sid and UidDn checks, so a request that
            // duplicates both login and Id reports the login.
            if (ExistedAdmin(admin) != null)
                throw new PilotServerException("Administrator with the same Id already exists");

            // The creator must exist in configuration, and the requested rights must pass
            // IsSubsetOf against the creator's own rights.
            EnsureCanGrant(admin.Access, creatorUserName);

            _configuration.CreateAdministrator(admin.Id, admin.Login, admin.DisplayName, admin.Sid, admin.UidDn,
                admin.Email, admin.Phone, admin.AllowedIp, password, admin.Access);

            if (_configuration.GetIgnoreAdminEvents().Contains(AdminEventKind.AdminAdded))
                return;
            // Journaled synchronously, after the record has been written.
            _adminJournal.LogAdminAddedAsync(creatorUserName, creatorIp.ToString(), DateTime.UtcNow,
                new DAdminChangedAdditional { DisplayName = admin.DisplayName, UserName = admin.Login }).GetAwaiter().GetResult();
        }

        public void UpdateAdministrator(DServerAdministrator admin, string password, string creatorUserName, IPEndPoint creatorIp)
        {
            ValidateAdministrator(admin);

            // A non-empty Sid or UidDn must already belong to some administrator, not necessarily
            // the one with this Id; the Id lookup below then picks the target.
            if (!string.IsNullOrEmpty(admin.Sid) && !_configuration.GetServerAdministrators().Any(a => !string.IsNullOrEmpty(a.Sid) && a.Sid.Equals(admin.Sid, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator not found");

            if (!string.IsNullOrEmpty(admin.UidDn) && !_configuration.GetServerAdministrators().Any(a => !string.IsNullOrEmpty(a.UidDn) && a.UidDn.Equals(admin.UidDn, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator not found");

            var toUpdate = ExistedAdmin(admin);
            if (toUpdate == null)
                throw new PilotServerException("Administrator not found");

            // The duplicate checks exclude the target by Id, so keeping the same login, Sid or
            // UidDn passes.
            if (_configuration.GetServerAdministrators().Any(a => a.Id != admin.Id && a.Login.Equals(admin.Login, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator with the same login already exists");

            if (!string.IsNullOrEmpty(admin.Sid) && _configuration.GetServerAdministrators().Any(a => a.Id != admin.Id && !string.IsNullOrEmpty(a.Sid) && a.Sid.Equals(admin.Sid, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator with the same SID already exists");

            if (!string.IsNullOrEmpty(admin.UidDn) && _configuration.GetServerAdministrators().Any(a => a.Id != admin.Id && !string.IsNullOrEmpty(a.UidDn) && a.UidDn.Equals(admin.UidDn, StringComparison.InvariantCultureIgnoreCase)))
                throw new PilotServerException("Administrator with the same UidDN already exists");

            // This runs even when access is unchanged, so no field can be edited on an
            // administrator with wider rights, except by that administrator itself.
            EnsureCanModify(toUpdate, creatorUserName);

            // The rights checks apply only when the normalized requested access differs from the
            // stored access.
            if (admin.Access.Normalize() != toUpdate.Access)
            {
                // Self is matched here by login, ignoring case, while EnsureCanModify compares
                // Ids.
                if (IsSelf(toUpdate, creatorUserName))
                    throw new AdminAccessDeniedException("Administrators cannot change their own access rights");

                EnsureCanGrant(admin.Access, creatorUserName);
                // Checked against the requested access, so removing Administrators from its last
                // holder throws.
                EnsureAdministratorsRemainManageable(toUpdate, admin.Access);
            }

            // Captured before the write, so the journal can record both the old and new names.
            var oldDisplayName = toUpdate.DisplayName;
            var oldUserName = toUpdate.Login;

            _configuration.UpdateAdministrator(admin.Id, admin.Login, admin.DisplayName, admin.Sid, admin.UidDn,
                admin.Email, admin.Phone, admin.AllowedIp, password, admin.Access);

            if (_configuration.GetIgnoreAdminEvents().Contains(AdminEventKind.AdminChanged))
                return;
            _adminJournal.LogAdminChangedAsync(creatorUserName, creatorIp.ToString(), DateTime.UtcNow,
                new DAdminChangedAdditional { DisplayName = admin.DisplayName, UserName = admin.Login, OldDisplayName = oldDisplayName, OldUserName = oldUserName }).GetAwaiter().GetResult();
        }

        void EnsureCanGrant(AdminAccess access, string initiatorLogin)
        {
            // An unknown initiator throws inside GetInitiator before any rights are compared.
            var initiator = GetInitiator(initiatorLogin);
            var requested = access.Normalize();
            if (!requested.IsSubsetOf(initiator.Access))
                throw new AdminAccessDeniedException("Cannot grant access rights beyond your own");
        }

        void EnsureCanModify(IAdministrator target, string initiatorLogin)
        {
            var initiator = GetInitiator(initiatorLogin);
            // Editing oneself always passes this check; otherwise the target's current access must
            // IsSubsetOf the initiator's.
            if (target.Id == initiator.Id)
                return;
            if (!target.Access.IsSubsetOf(initiator.Access))
                throw new AdminAccessDeniedException("Cannot modify an administrator whose access rights exceed your own");
        }

        void EnsureAdministratorsRemainManageable(IAdministrator target, AdminAccess newAccess)
        {
            if (newAccess.Has(AdminAccess.Administrators))
                return;

            // Looks for any other administrator, by Id, whose access Has Administrators; the
            // target's own current rights are ignored because they are being replaced or removed.
            var remainsManageable = _configuration.GetServerAdministrators()
                .Any(a => a.Id != target.Id && a.Access.Has(AdminAccess.Administrators));
            if (!remainsManageable)
                throw new PilotServerException("At least one administrator must be able to manage administrators");
        }

        bool IsSelf(IAdministrator target, string initiatorLogin)
        {
            return target.Login.Equals(initiatorLogin, StringComparison.InvariantCultureIgnoreCase);
        }

        IAdministrator GetInitiator(string initiatorLogin)
        {
            var initiator = _configuration.GetAdministrator(initiatorLogin);
            // An unknown initiator login raises access-denied rather than not-found.
            if (initiator == null)
                throw new AdminAccessDeniedException("The administrator performing the operation is unknown");
            return initiator;
        }

        private IAdministrator ExistedAdmin(DServerAdministrator administrator)
        {
            // Matches by Id only and returns null when no record has that Id.
            return _configuration.GetServerAdministrators().FirstOrDefault(a => a.Id == administrator.Id);
        }

        void ValidateAdministrator(DServerAdministrator admin)
        {
            if (admin.Id.Equals(Guid.Empty))
                throw new PilotServerException("Administrator Id not set");
            if (string.IsNullOrEmpty(admin.Login))
                throw new PilotServerException("Administrator login not set");

            // Only administrators without a Sid are barred from backslash and forward slash in the
            // login; this includes those identified only by UidDn.
            if (string.IsNullOrEmpty(admin.Sid))
            {
                if (admin.Login.Contains(@"\") || admin.Login.Contains("/"))
                    throw new PilotServerException("Illegal characters in login");
            }         
        }


        #endregion

    }
}
