/*
 * Central contract for server administration. It signs in administrators by password, Windows SID
 * or security context, and it keeps the administrator list through create, update and delete calls
 * that record the initiator and the endpoint. It reads the admin journal, looks up domain and LDAP
 * users, and holds the LDAP, OIDC, directory attribute mapping and URL handler settings. It also
 * exposes the token validator and the authentication mode.
 */
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;
using LdapServer = Welletec.Pilot.DataClasses.LdapServer;

namespace Welletec.Pilot.Server
{
    public interface IServerAdminManager
    {
        IEnumerable<DServerAdministrator> GetServerAdministrators();
        IAdministrator GetAdministrator(string login);
        Task AuthAsync(string login, string password, ISecurityContext securityContext, IPEndPoint ipEndPoint);
        /// <summary>
        /// The import API's root checks: by login and AES-protected password, and by the SID of a
        /// Windows sign-in.
        /// </summary>
        bool Authorize(string login, string protectedPassword);
        bool WinAuthorize(string sid);
        /// <summary>
        /// Passwords arrive in protected form, and each change carries the initiator's name and
        /// endpoint.
        /// </summary>
        void CreateAdministrator(DServerAdministrator admin, string protectedPassword, string creatorUserName, IPEndPoint creatorIp);
        void UpdateAdministrator(DServerAdministrator admin, string protectedPassword, string initiator, IPEndPoint ip);
        void DeleteAdministrator(DServerAdministrator admin, string initiator, IPEndPoint ip);

        IEnumerable<string> GetDomains();
        IEnumerable<AdUser> GetAdUsers(string domainName, string searchRequest);
        AdUser GetAdUser(string sid, string domainName);

        Task<IEnumerable<LdapUser>> GetLdapUsersAsync(string searchRequest);
        Task<LdapUser> GetLdapUserAsync(string userId);
        /// <summary>
        /// The LDAP server is set from separate fields, password included, and read back as one
        /// LdapServer.
        /// </summary>
        void SetLdapServer(string url, bool enableSsl, string sslThumbprint, bool useVlv, string username, string password, LdapParameters ldapParameters);
        LdapServer GetLdapServer();
        IOidcServer GetOidcServer();

        ITokenValidator TokenValidator { get; }
        Task LogoutAsync(string userName, IPEndPoint ipEndPoint);
        void SetActiveDirectoryAttributesMapping(ActiveDirectoryAttributesMapping activeDirectoryAttributesMapping);
        ActiveDirectoryAttributesMapping GetActiveDirectoryAttributesMapping();

        /// <summary>
        /// Takes the same filters as IAdminJournal.GetAdminActionsAsync.
        /// </summary>
        Task<List<DAdminAction>> GetAdminActionsAsync(
            string userName,
            string ip,
            DateTime? startDate,
            DateTime? endDate,
            AdminEventKind[] eventKinds,
            ulong? fromId,
            int count);
        AuthenticationMode GetAuthenticationMode();

        UrlHandlerConfiguration GetUrlHandlerConfiguration();

        void SetUrlHandlerConfiguration(UrlHandlerConfiguration config);
        
    }

}
