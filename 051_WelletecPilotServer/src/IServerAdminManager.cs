/*
 * Declares the server-administration operations. They cover listing, authenticating, creating,
 * updating and deleting administrators, and looking up domains, Active Directory users and LDAP
 * users. They also set and read the LDAP server and the AD attribute mapping, expose the OIDC
 * server and token validator, log users out, and query admin actions.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Auth;
using Welletec.Pilot.Server.Core;
using LdapServer = Welletec.Pilot.DataClasses.LdapServer;

namespace Welletec.Pilot.Server
{
    public interface IServerAdminManager
    {
        IEnumerable<DServerAdministrator> GetServerAdministrators();
        Task AuthAsync(string login, string protectedPassword, ISecurityContext securityContext, IPEndPoint ipEndPoint);
        /// <summary>
        /// Each change to an administrator takes the initiator's name and IP endpoint along with
        /// the affected administrator.
        /// </summary>
        void CreateAdministrator(DServerAdministrator admin, string protectedPassword, string creatorUserName, IPEndPoint creatorIp);
        void UpdateAdministrator(DServerAdministrator admin, string protectedPassword, string initiator, IPEndPoint ip);
        void DeleteAdministrator(DServerAdministrator admin, string initiator, IPEndPoint ip);
        IEnumerable<string> GetDomains();
        IEnumerable<AdUser> GetAdUsers(string domainName, string searchRequest);
        AdUser GetAdUser(string sid, string domainName);
        Task<IEnumerable<LdapUser>> GetLdapUsersAsync(string searchRequest);
        
        Task<LdapUser> GetLdapUserAsync(string userId);
        
        void SetLdapServer(string url, bool enableSsl, string sslThumbprint, bool useVlv, string username, string password, LdapParameters ldapParameters);
        LdapServer GetLdapServer();
        IOidcServer GetOidcServer();
        TokenValidator TokenValidator { get; }
        void Logout(string userName, IPEndPoint ipEndPoint);
        void SetActiveDirectoryAttributesMapping(ActiveDirectoryAttributesMapping activeDirectoryAttributesMapping);
        ActiveDirectoryAttributesMapping GetActiveDirectoryAttributesMapping();
        /// <summary>
        /// Takes optional user, IP, date bounds and event kinds as filters, plus an optional
        /// starting id and a count.
        /// </summary>
        List<DAdminAction> GetAdminActions(string userName, string ip, System.DateTime? startDate, System.DateTime? endDate, AdminEventKind[] eventKinds, ulong? fromId, int count);
    }
}
