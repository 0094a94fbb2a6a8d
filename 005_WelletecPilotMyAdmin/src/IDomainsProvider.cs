using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The server's directory services as the administrator sees them: its domains and their
    /// users, LDAP users, and the mapping of directory attributes to person fields.
    /// </summary>
    public interface IDomainsProvider
    {
        IEnumerable<string> GetDomains();

        IEnumerable<AdUser> GetAdUsers(string domainName);

        AdUser GetAdUser(string sid, string domainName);

        Task<LdapUser> GetLdapUserAsync(string login);

        /// <summary>
        /// The LDAP users the search request finds.
        /// </summary>
        Task<IEnumerable<LdapUser>> FindLdapUsersAsync(string searchRequest);

        ActiveDirectoryAttributesMapping GetActiveDirectoryAttributesMapping();

        void SetActiveDirectoryAttributesMapping(ActiveDirectoryAttributesMapping mapping);
    }
}
