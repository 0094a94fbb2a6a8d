/*
 * Runs one LDAP search capped at maxResults through search constraints and drains the responses
 * into a list. Only search result entries are kept; any other message kind is skipped.
 */
using Novell.Directory.Ldap;
using Novell.Directory.Ldap.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    class SimpleLdapSearchStrategy : ILdapSearchStrategy
    {
        public async Task<IEnumerable<LdapEntry>> SearchAsync(LdapConnection ldapConn, string searchBase, string filter, string[] attrs, int scope, int maxResults)
        {
            var searchConstraints = new LdapSearchConstraints { MaxResults = maxResults };
            var results = await ldapConn.SearchAsync(searchBase, scope, filter, attrs, false, null, searchConstraints);
            var entries = new List<LdapEntry>();

            LdapMessage message;
            // GetResponse returns null once the search has completed, which ends the loop.
            while ((message = results.GetResponse()) != null)
            {
                if (message is LdapSearchResult searchResult)
                {
                    entries.Add(searchResult.Entry);
                }
            }

            return entries;
        }
    }
}
