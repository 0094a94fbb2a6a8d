/*
 * Runs an LDAP search on a given connection with a search base, filter, attributes, scope and a
 * result cap, returning the entries asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Novell.Directory.Ldap;

namespace Welletec.Pilot.Server
{
    interface ILdapSearchStrategy
    {
        Task<IEnumerable<LdapEntry>> SearchAsync(LdapConnection ldapConn, string searchBase, string filter, string[] attrs, int scope, int maxResults);
    }
}
