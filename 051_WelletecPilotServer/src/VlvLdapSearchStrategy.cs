/*
 * Fetches entries with a virtual-list-view search sorted by cn, with the sort control marked
 * critical, reading 100 entries per page.
 */
using Novell.Directory.Ldap;
using Novell.Directory.Ldap.Controls;
using Novell.Directory.Ldap.SearchExtensions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    class VlvLdapSearchStrategy : ILdapSearchStrategy
    {
        public async Task<IEnumerable<LdapEntry>> SearchAsync(LdapConnection ldapConn, string searchBase, string filter, string[] attrs, int scope, int maxResults)
        {
            return await ldapConn.SearchUsingVlvAsync(new LdapSortControl(new LdapSortKey("cn"), true), new SearchOptions(searchBase, scope, filter, attrs), 100);
        }
    }
}
