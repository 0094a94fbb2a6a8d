// Stand-in for the Novell.Directory.Ldap.SearchExtensions virtual-list-view search (the Novell
// LDAP library, not served by any registry). It pages through a sorted result with the
// System.DirectoryServices.Protocols VLV and sort request controls.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Novell.Directory.Ldap.Controls;
using Protocols = System.DirectoryServices.Protocols;

namespace Novell.Directory.Ldap.SearchExtensions
{
    public static class LdapVlvExtensions
    {
        /// <summary>
        /// Reads the whole sorted result, pageSize entries per request, until the server's count
        /// of matching entries is reached or a page comes back empty.
        /// </summary>
        public static Task<List<LdapEntry>> SearchUsingVlvAsync(this LdapConnection connection, LdapSortControl sortControl,
            SearchOptions options, int pageSize = 100)
        {
            return Task.Run(() =>
            {
                var result = new List<LdapEntry>();
                var offset = 1;
                while (true)
                {
                    var request = new Protocols.SearchRequest(options.SearchBase, options.Filter,
                        (Protocols.SearchScope)options.Scope, options.TargetAttributes);
                    request.Controls.Add(sortControl.ToRequestControl());
                    request.Controls.Add(new Protocols.VlvRequestControl(0, pageSize - 1, offset));

                    var page = connection.SendSearch(request, out var controls);
                    result.AddRange(page);

                    var vlvResponse = controls?.OfType<Protocols.VlvResponseControl>().FirstOrDefault();
                    offset += page.Count;
                    if (page.Count == 0 || vlvResponse == null || offset > vlvResponse.ContentCount)
                        break;
                }

                return result;
            });
        }
    }
}
