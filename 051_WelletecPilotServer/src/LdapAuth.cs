/*
 * Two search strategies run an LDAP query and return its entries as a list: a plain search limited
 * to maxResults, and a virtual-list-view search sorted on cn.
 */
namespace Welletec.Pilot.Server;

using System;


internal class SimpleLdapSearchStrategy : ILdapSearchStrategy
{
    public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Novell.Directory.Ldap.LdapEntry>> SearchAsync(Novell.Directory.Ldap.LdapConnection ldapConn, string searchBase, string filter, string[] attrs, int scope, int maxResults)
    {
        var cons = new Novell.Directory.Ldap.LdapSearchConstraints()
        {
            MaxResults = maxResults
        };
        var queue = await ldapConn.SearchAsync(searchBase, scope, filter, attrs, false, null, cons);
        var result = new System.Collections.Generic.List<Novell.Directory.Ldap.LdapEntry>();
        Novell.Directory.Ldap.LdapMessage message;
        // GetResponse returns null once the search is complete, and any message that is not an
        // entry is dropped.
        while ((message = queue.GetResponse()) != null)
        {
            if (message is Novell.Directory.Ldap.LdapSearchResult searchResult)
                result.Add(searchResult.Entry);
        }

        return result;
    }
}

internal class VlvLdapSearchStrategy : ILdapSearchStrategy
{
    public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Novell.Directory.Ldap.LdapEntry>> SearchAsync(Novell.Directory.Ldap.LdapConnection ldapConn, string searchBase, string filter, string[] attrs, int scope, int maxResults)
    {
        // The sort control on cn is marked critical, so a server that cannot sort rejects the
        // search rather than ignoring the control.
        var ldapSortControl = new Novell.Directory.Ldap.Controls.LdapSortControl(new Novell.Directory.Ldap.Controls.LdapSortKey("cn"), true);

        return await ldapConn.SearchUsingVlvAsync(ldapSortControl, 
            new Novell.Directory.Ldap.SearchOptions(searchBase, scope, filter, attrs));
    }
}
