/*
 * Looks up directory users: Active Directory users by SID or by search text within a named domain,
 * and LDAP users asynchronously by uid or search text. It also lists the domains.
 */
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public interface IDomainInfoProvider
    {
        DomainUser GetAdUser(string sid, string domainName);
        Task<LdapUser> GetLdapUserAsync(string uid);

        IEnumerable<string> GetDomains();
        IEnumerable<AdUser> GetAdUsers(string domainName, string searchRequest);
        Task<IEnumerable<LdapUser>> GetLdapUsersAsync(string searchRequest);
    }
}
