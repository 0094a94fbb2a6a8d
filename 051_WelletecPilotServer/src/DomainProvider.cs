/*
 * Looks up users and domains in two ways: through the System.DirectoryServices Active Directory
 * API, which works only on Windows, and through a configured LDAP server reached over a Novell
 * LDAP connection. Domain listing collects the current forest's domains plus the targets of its
 * trusts. AD user search and single-user lookup by SID open a Domain with GetDomainSafe and query
 * it with DirectorySearcher, reading the attribute names supplied by the mapping manager. LDAP
 * search builds a prefix filter, binds with the configured account, picks a plain or VLV strategy
 * and turns each entry into an LdapUser. Every search value goes through EscapeFilterValue before
 * it enters a filter.
 */
namespace Welletec.Pilot.Server
{
    using System;
    using System.DirectoryServices;
    using System.DirectoryServices.ActiveDirectory;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Server.Core;
    using log4net;

    internal class DomainProvider : IDomainInfoProvider
    {
        /// <summary>
        /// Holds the userAccountControl bits tested in DomainUser, plus directory attribute names
        /// that the mapping does not cover.
        /// </summary>
        private static class Resource
        {
            public const string AD_DESCRIPTION = "description";
            public const string OBJECT_SID = "objectSid";

            public const int ACCOUNTDISABLE = 0x0002;
            public const int LOCKOUT = 0x0010; // 16
            public const int NORMAL_ACCOUNT = 0x0200; // 512
        }

        /// <summary>
        /// Source of the LDAP server settings; each LDAP method calls GetLdapServer afresh instead
        /// of keeping the result.
        /// </summary>
        private readonly ILdapConfiguration _ldapConfiguration;
        private readonly ILdapAuth _ldapAuth;
        /// <summary>
        /// Supplies the AD attribute names used in filters and property loads; it is read at the
        /// start of each AD search.
        /// </summary>
        private readonly IADAttributesMappingManager _iadAttributesMappingManager;
        private readonly ILog _logger = LogManager.GetLogger(typeof(DomainProvider));

        public DomainProvider(ILdapConfiguration ldapConfiguration, ILdapAuth ldapAuth, IADAttributesMappingManager iadAttributesMappingManager)
        {
            _ldapConfiguration = ldapConfiguration;
            _ldapAuth = ldapAuth;
            _iadAttributesMappingManager = iadAttributesMappingManager;
        }

        /// <summary>
        /// Returns the deduplicated names of the forest's domains and of the targets of trusts held
        /// by the current domain and forest. Because it is an iterator, nothing runs until it is
        /// first enumerated, so the Windows and domain-membership checks throw then, not at the
        /// call. All names are gathered before the first is yielded, so an AD server-down or
        /// operation error yields an empty sequence rather than a partial one.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetDomains()
        {
            CheckOS();

            if (!Welletec.Pilot.Common.Connection.DomainHelper.IsInDomain())
                throw new PilotServerException("Domain controllers not available");

            // The HashSet drops repeats, such as a domain reached both as a forest member and as a
            // trust target; its default comparison is case-sensitive.
            var domainNames = new System.Collections.Generic.HashSet<string>();
            try
            {
                // Both Forest and Domain are disposable and are released before any name is
                // yielded.
                using (var currentForest = Forest.GetCurrentForest())
                using (var currentDomain = Domain.GetCurrentDomain())
                {
                    var domains = currentForest.Domains;
                    foreach (Domain domain in domains)
                    {
                        domainNames.Add(domain.Name);
                    }

                    var domainTrusts = currentDomain.GetAllTrustRelationships();
                    foreach (TrustRelationshipInformation trust in domainTrusts)
                    {
                        domainNames.Add(trust.TargetName);
                    }

                    var forestTrusts = currentForest.GetAllTrustRelationships();
                    foreach (TrustRelationshipInformation trust in forestTrusts)
                    {
                        domainNames.Add(trust.TargetName);
                    }
                }
            }
            catch (ActiveDirectoryServerDownException)
            {
                yield break;
            }
            catch (ActiveDirectoryOperationException)
            {
                yield break;
            }

            foreach (var domainName in domainNames)
                yield return domainName;
        }

        /// <summary>
        /// Prefix-searches the LDAP server across the login, position, full-name and mail
        /// attributes named in the server parameters. For request jo with attributes uid, title, cn
        /// and mail, the filter is (|(uid=jo*)(title=jo*)(cn=jo*)(mail=jo*)). A null or empty
        /// request gives an empty filter, which leaves only the configured server filter, if any,
        /// that SearchUsersAsync adds.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<LdapUser>> GetLdapUsersAsync(string searchRequest)
        {
            var ldapParams = _ldapConfiguration.GetLdapServer().Parameters;
            // Escaping first stops *, ( and ) typed by the user from changing the filter, so the
            // trailing * added below is the only wildcard.
            var escapedRequest = EscapeFilterValue(searchRequest);
            var searchFilter = string.IsNullOrEmpty(searchRequest)
                ? string.Empty
                : $"(|({ldapParams.Login}={escapedRequest}*)" +
                  $"({ldapParams.Position}={escapedRequest}*)" +
                  $"({ldapParams.FullName}={escapedRequest}*)" +
                  $"({ldapParams.Mail}={escapedRequest}*))";

            return await SearchUsersAsync(searchFilter);
        }

        /// <summary>
        /// Looks for an exact match on the login attribute and returns the first entry the search
        /// yields, or null when nothing matches or no match has a full name.
        /// </summary>
        public async System.Threading.Tasks.Task<LdapUser> GetLdapUserAsync(string uid)
        {
            var ldapParams = _ldapConfiguration.GetLdapServer().Parameters;
            var searchFilter = $"({ldapParams.Login}={EscapeFilterValue(uid)})";

            var users = await SearchUsersAsync(searchFilter);
            return users.FirstOrDefault();
        }

        /// <summary>
        /// Runs one LDAP search on a connection lent by UseConnectionAsync, binding first with the
        /// configured account and password. When a server filter is configured, it is ANDed with
        /// the caller's filter: (uid=ann) with server filter (objectClass=person) gives
        /// (&amp;(uid=ann)(objectClass=person)).
        /// </summary>
        private async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<LdapUser>> SearchUsersAsync(string filter)
        {
            var ldapServer = _ldapConfiguration.GetLdapServer();
            return await _ldapAuth.UseConnectionAsync(async connection =>
            {
                await connection.BindAsync(ldapServer.UserId, ldapServer.GetPassword());
                if (!string.IsNullOrEmpty(ldapServer.Parameters.Filter))
                    filter = "(&" + filter + ldapServer.Parameters.Filter + ")";

                var url = new Uri(ldapServer.Url);
                var searchBase = url.Segments[1];
                var decodeSearchBase = System.Web.HttpUtility.UrlDecode(searchBase);
                // UseVlv picks a virtual-list-view search sorted on cn; otherwise a plain search
                // capped by MaxSearchResults runs.
                var strategy = ldapServer.UseVlv ? (ILdapSearchStrategy)new VlvLdapSearchStrategy() : new SimpleLdapSearchStrategy();
                // Only configured attribute names are requested; empty ones are dropped so the
                // request carries no blank attribute.
                var attrsToRequest = new[]
                    {
                        ldapServer.Parameters.FullName,
                        ldapServer.Parameters.DisplayName,
                        ldapServer.Parameters.Login,
                        ldapServer.Parameters.Mail,
                        ldapServer.Parameters.Phone,
                        ldapServer.Parameters.AccountLock,
                        ldapServer.Parameters.DistinguishedName,
                        ldapServer.Parameters.Position
                    }
                    .Where(x => !string.IsNullOrEmpty(x))
                    .ToArray();

                var result = new System.Collections.Generic.List<LdapUser>();
                var entries = await strategy.SearchAsync(connection, decodeSearchBase, filter, attrsToRequest, (int)ldapServer.Parameters.Scope, ldapServer.Parameters.MaxSearchResults);
                foreach (var entry in entries)
                {
                    var user = new LdapUser();
                    // Entries that lack a full name are left out of the result.
                    if (!FillLdapUserInfo(entry, user))
                        continue;

                    result.Add(user);
                }

                return result;
            });
        }

        /// <summary>
        /// Copies the configured attributes of one entry into user. It returns false, leaving user
        /// partly filled, when the full-name attribute is missing or empty. Display name, mail and
        /// phone are read only when their attribute name is configured, so unconfigured ones keep
        /// LdapUser's defaults.
        /// </summary>
        private bool FillLdapUserInfo(Novell.Directory.Ldap.LdapEntry entry, LdapUser user)
        {
            var ldapParams = _ldapConfiguration.GetLdapServer().Parameters;
            var attributeSet = entry.GetAttributeSet();
            user.FullName = attributeSet.GetAttributeSafe(ldapParams.FullName)?.StringValue;

            if (string.IsNullOrEmpty(user.FullName))
                return false;
            if (!string.IsNullOrEmpty(ldapParams.DisplayName))
                user.DisplayName = attributeSet.GetAttributeSafe(ldapParams.DisplayName)?.StringValue;

            user.UidLogin = attributeSet.GetAttributeSafe(ldapParams.Login)?.StringValue;
            if (!string.IsNullOrEmpty(ldapParams.Mail))
                user.Email = attributeSet.GetAttributeSafe(ldapParams.Mail)?.StringValue;
            if (!string.IsNullOrEmpty(ldapParams.Phone))
                user.Phone = attributeSet.GetAttributeSafe(ldapParams.Phone)?.StringValue;
            var accountLock = attributeSet.GetAttributeSafe(ldapParams.AccountLock)?.StringValue;
            var dn = entry.Dn;
            var distinguishedName = attributeSet.GetAttributeSafe(ldapParams.DistinguishedName)?.StringValue;
            // The configured DN attribute takes precedence; when it is absent or empty, the
            // entry's own DN is used.
            user.UidDn = string.IsNullOrEmpty(distinguishedName) ? dn : distinguishedName;

            // Attribute missing gives None. "true" in any case, surrounding spaces allowed,
            // gives Inactive. Any other value, such as "false" or "1", gives Active.
            if (accountLock != null)
                user.AccountState = bool.TryParse(accountLock, out var locked) && locked
                    ? AccountStates.Inactive
                    : AccountStates.Active;
            else
                user.AccountState = AccountStates.None;

            // A multi-valued position becomes a single OrgUnits entry: the values Engineer and
            // Lead give "Engineer, Lead".
            var position = attributeSet.GetAttributeSafe(ldapParams.Position);
            if (position != null)
                user.OrgUnits.Add(string.Join(", ", position.StringValueArray));
            return true;
        }

        /// <summary>
        /// Lazily enumerates person user objects in the named domain, optionally prefix-matched on
        /// account name, full name or mail. The domain, searcher and result set stay open while the
        /// caller enumerates and are disposed when enumeration ends or the enumerator is disposed.
        /// An unknown domain yields nothing, and entries without an account name or SID are
        /// skipped.
        /// </summary>
        public System.Collections.Generic.IEnumerable<AdUser> GetAdUsers(string domainName, string searchRequest)
        {
            CheckOS();

            var adAttributesMapping = _iadAttributesMappingManager.GetADAttributesMapping();

            // A using statement accepts a null resource, so the not-found case can be checked
            // inside it.
            using (var domain = GetDomainSafe(domainName))
            {
                if (domain == null)
                    yield break;

                using (var entry = domain.GetDirectoryEntry())
                using (var searcher = new DirectorySearcher(entry))
                {
                    var escapedRequest = EscapeFilterValue(searchRequest);
                    var searchFilter = string.IsNullOrEmpty(searchRequest)
                        ? string.Empty
                        : $"(|({adAttributesMapping.AccountName}={escapedRequest}*)" +
                          $"({adAttributesMapping.FullName}={escapedRequest}*)" +
                          $"({adAttributesMapping.Mail}={escapedRequest}*))";

                    // Results are limited to objects that are both class user and category person.
                    // With request ann and mapping sAMAccountName, cn and mail, the filter is
                    // (&(objectClass=user)(objectCategory=person)(|(sAMAccountName=ann*)(cn=ann*)(mail=ann*))).
                    searcher.Filter = "(&(objectClass=user)(objectCategory=person)" + searchFilter + ")";
                    // A nonzero PageSize makes DirectorySearcher fetch results in pages of 1000,
                    // so searches larger than the server's size limit are still returned in full.
                    searcher.PageSize = 1000;
                    searcher.PropertiesToLoad.AddRange(new[]
                    {
                        adAttributesMapping.AccountName,
                        adAttributesMapping.DistinguishedName,
                        adAttributesMapping.FullName,
                        Resource.OBJECT_SID,
                        adAttributesMapping.Mail,
                        adAttributesMapping.Phone
                    });

                    // Display name is optional in the mapping; when it is empty, GetPropertyValue
                    // returns null for it below.
                    if (!string.IsNullOrEmpty(adAttributesMapping.DisplayName))
                        searcher.PropertiesToLoad.Add(adAttributesMapping.DisplayName);

                    using (var results = searcher.FindAll())
                    {
                        foreach (SearchResult result in results)
                        {
                            var accountName = GetPropertyValue<string>(result, adAttributesMapping.AccountName);
                            if (accountName == null)
                                continue;

                            var sidBytes = GetPropertyValue<byte[]>(result, Resource.OBJECT_SID);
                            if (sidBytes == null)
                                continue;

                            // objectSid arrives as binary, and SecurityIdentifier renders it in
                            // its S-1-… string form.
                            var sid = new SecurityIdentifier(sidBytes, 0).ToString();

                            var distinguishedName = GetPropertyValue<string>(result, adAttributesMapping.DistinguishedName);
                            var displayName = GetPropertyValue<string>(result, adAttributesMapping.DisplayName);
                            var fullName = GetPropertyValue<string>(result, adAttributesMapping.FullName);
                            var email = GetPropertyValue<string>(result, adAttributesMapping.Mail);
                            var phone = GetPropertyValue<string>(result, adAttributesMapping.Phone);

                            var user = new AdUser { Sid = sid, Name = accountName, DisplayName = displayName, FullName = fullName, Email = email, Phone = phone };
                            // Org units come from the DN, the one nearest the root first; see
                            // ParseOrgUnits.
                            user.OrgUnits.AddRange(ParseOrgUnits(distinguishedName));

                            yield return user;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first value of a search-result property, cast with as. It returns null when
        /// the name is empty, the result is null, the property has no values or the value is not a
        /// T. So asking for objectSid as a string gives null, because its value is a byte array.
        /// </summary>
        private static T GetPropertyValue<T>(SearchResult result, string propertyName) where T : class
        {
            if (string.IsNullOrEmpty(propertyName))
                return null;

            if (result != null)
            {
                var values = result.Properties[propertyName];
                if (values is { Count: > 0 })
                    return values[0] as T;
            }

            return null;
        }

        /// <summary>
        /// Keeps the OU components of a DN, matched case-insensitively, and reverses them so the
        /// one nearest the root comes first: CN=Ann,OU=Sales,OU=Europe,DC=corp gives Europe, then
        /// Sales. A null or empty DN gives none.
        /// </summary>
        private System.Collections.Generic.IEnumerable<string> ParseOrgUnits(string distinguishedName)
        {
            var items = ParseDistinguishedName(distinguishedName);
            return items.Where(x => string.Compare(x.Key, "OU", StringComparison.InvariantCultureIgnoreCase) == 0).Reverse().Select(x => x.Value);
        }

        /// <summary>
        /// Splits a DN into ordered name/value pairs in one pass. Characters go to the name buffer
        /// until '=', then to the value buffer until ',', which emits a pair and resets both
        /// counts. CN=Ann,OU=Sales gives (CN, Ann) and (OU, Sales). Null or empty input gives an
        /// empty list; any other input gives at least one pair, because the last component is
        /// emitted after the loop.
        /// </summary>
        public static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> ParseDistinguishedName(string input)
        {
            var pos = 0;
            var lastPos = 0;
            var i = 0;
            char[] attrTypeChars = new char[50];
            char[] attrValueChars = new char[200];
            var isAttributeName = true;
            string attrName;
            string attrValue;
            var result = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

            if (string.IsNullOrEmpty(input))
                return result;

            while (pos < input.Length)
            {
                var chr = input[pos++];
                switch (chr)
                {
                    // A backslash and the character after it are copied into the value as they
                    // are, so an escaped comma does not end the component: CN=Smith\, Ann keeps
                    // the value Smith\, Ann, escape included.
                    case '\\':
                        attrValueChars[i++] = chr;
                        attrValueChars[i++] = input[pos++];
                        break;
                    case '=':
                        isAttributeName = false;
                        break;
                    case ',':
                        isAttributeName = true;
                        // The buffers are reused without clearing, so only the first lastPos or i
                        // characters belong to this pair.
                        attrName = new string(attrTypeChars).Substring(0, lastPos);
                        attrValue = new string(attrValueChars).Substring(0, i);
                        result.Add(new System.Collections.Generic.KeyValuePair<string, string>(attrName, attrValue));
                        lastPos = i = 0;
                        break;
                    default:
                        if (isAttributeName)
                        {
                            attrTypeChars[lastPos++] = chr;
                        }
                        else
                        {
                            attrValueChars[i++] = chr;
                        }
                        break;

                }
            }

            // The last component has no trailing comma, so it is emitted here.
            attrName = new string(attrTypeChars).Substring(0, lastPos);
            attrValue = new string(attrValueChars).Substring(0, i);
            result.Add(new System.Collections.Generic.KeyValuePair<string, string>(attrName, attrValue));

            return result;
        }

        /// <summary>
        /// Builds a DomainUser from a search result and reads the first account-name and SID values
        /// directly, so both must be present. A missing full name, display name or description
        /// becomes an empty string, while a missing mail or phone stays null through
        /// GetPropertyValue.
        /// </summary>
        private static DomainUser DomainUser(SearchResult result, IADAttributesMapping iadAttributesMapping)
        {
            var accountName = result.Properties[iadAttributesMapping.AccountName][0].ToString();
            var objectSid = (byte[])result.Properties[Resource.OBJECT_SID][0];
            var accountControl = 0x200; //ADS_USER_FLAG_ENUM.ADS_UF_NORMAL_ACCOUNT default
            if (result.Properties.Contains(iadAttributesMapping.AccountControl) && (result.Properties[iadAttributesMapping.AccountControl]).Count > 0)
                accountControl = (int)result.Properties[iadAttributesMapping.AccountControl][0];

            // Each flag is tested by masking. For example, userAccountControl 514 (0x202) gives
            // disabled and normal account, not locked out. When the attribute is missing, the
            // default 0x200 gives an enabled normal account.
            var isDisabled = Convert.ToBoolean((accountControl & Resource.ACCOUNTDISABLE));
            var isLockout = Convert.ToBoolean((accountControl & Resource.LOCKOUT));
            var isNormalAccount = Convert.ToBoolean((accountControl & Resource.NORMAL_ACCOUNT));

            var fullName = string.Empty;
            if (result.Properties.Contains(iadAttributesMapping.FullName) && result.Properties[iadAttributesMapping.FullName].Count > 0)
                fullName = result.Properties[iadAttributesMapping.FullName][0].ToString();

            var displayName = string.Empty;
            if (result.Properties.Contains(iadAttributesMapping.DisplayName) && result.Properties[iadAttributesMapping.DisplayName].Count > 0)
                displayName = result.Properties[iadAttributesMapping.DisplayName][0].ToString();

            var description = string.Empty;
            if (result.Properties.Contains(Resource.AD_DESCRIPTION) && result.Properties[Resource.AD_DESCRIPTION].Count > 0)
                description = result.Properties[Resource.AD_DESCRIPTION][0].ToString();

            var sid = new SecurityIdentifier(objectSid, 0);
            // Translating the SID gives the DOMAIN\name form stored as AccountName, next to the
            // raw attribute value kept in SmAccountName.
            var ntAccount = (NTAccount)sid.Translate(typeof(NTAccount));
            var email = GetPropertyValue<string>(result, iadAttributesMapping.Mail);
            var phone = GetPropertyValue<string>(result, iadAttributesMapping.Phone);
            return new DomainUser
            {
                Sid = sid.ToString(),
                SmAccountName = accountName,
                AccountName = ntAccount.ToString(),
                IsDisabled = isDisabled,
                IsLockout = isLockout,
                IsNormalAccount = isNormalAccount,
                FullName = fullName,
                DisplayName = displayName,
                Description = description,
                Email = email,
                Phone = phone
            };
        }

        /// <summary>
        /// Finds a user by SID string; null means not found. With no domain name, it tries each
        /// name from GetDomains in turn, skips domains that cannot be opened and returns the first
        /// match. With a domain name, it searches only that domain.
        /// </summary>
        public DomainUser GetAdUser(string sid, string domainName = null)
        {
            CheckOS();

            if (string.IsNullOrEmpty(domainName))
            {
                // GetDomains is enumerated here, so its Windows and membership checks run at this
                // point, and an AD error inside it leaves no domain to search.
                var domains = GetDomains();
                foreach (var domain in domains)
                {
                    // Each opened Domain is disposed before the next is tried, including the one
                    // the match came from.
                    using (var d = GetDomainSafe(domain))
                    {
                        if (d == null)
                            continue;
                        var user = GetAdUserFromDomain(sid, d);
                        if (user == null)
                            continue;
                        return user;
                    }
                }
                return null;
            }

            using (var domain = GetDomainSafe(domainName))
            {
                return domain == null ? null : GetAdUserFromDomain(sid, domain);
            }
        }

        /// <summary>
        /// Searches one domain for the object whose objectSid equals the given SID and converts the
        /// single hit with DomainUser. Empty mapping names are removed from the property list, and
        /// a search with no hit is logged at debug level and returns null.
        /// </summary>
        private DomainUser GetAdUserFromDomain(string sid, Domain domain)
        {
            var adAttributesMapping = _iadAttributesMappingManager.GetADAttributesMapping();
            using (var entry = domain.GetDirectoryEntry())
            using (var searcher = new DirectorySearcher(entry))
            {
                // For sid S-1-5-21-1-2-3-1001 the filter is (objectSid=S-1-5-21-1-2-3-1001);
                // escaping leaves such strings unchanged because they contain none of the escaped
                // characters.
                searcher.Filter = "(" + Resource.OBJECT_SID + "=" + EscapeFilterValue(sid) + ")";
                searcher.PropertiesToLoad.AddRange(new[]
                {
                    adAttributesMapping.AccountName,
                    adAttributesMapping.FullName,
                    adAttributesMapping.DisplayName,
                    Resource.AD_DESCRIPTION,
                    adAttributesMapping.AccountControl,
                    Resource.OBJECT_SID,
                    adAttributesMapping.Mail,
                    adAttributesMapping.Phone
                }.Where(x => !string.IsNullOrEmpty(x)).ToArray());
                var result = searcher.FindOne();

                if (result is null)
                {
                    _logger.Debug("search.FindOne() = null");
                    _logger.Debug("Return null");
                    return null;
                }

                if (!result.Properties.Contains(adAttributesMapping.AccountName) && result.Properties[adAttributesMapping.AccountName].Count == 0)
                {
                    _logger.Debug("First condition = TRUE");
                    _logger.Debug("Return null");
                    return null;
                }

                if (!result.Properties.Contains(Resource.OBJECT_SID) && result.Properties[Resource.OBJECT_SID].Count == 0)
                {
                    _logger.Debug("Second condition = TRUE");
                    _logger.Debug("Return null");
                    return null;
                }

                return DomainUser(result, adAttributesMapping);
            }
        }

        /// <summary>
        /// Opens the named domain. It logs the error and returns null when the platform is
        /// unsupported or no such domain is found; other exceptions reach the caller. The caller
        /// owns and disposes the returned Domain.
        /// </summary>
        private Domain GetDomainSafe(string domainMame)
        {
            try
            {
                var ctx = new DirectoryContext(DirectoryContextType.Domain, domainMame);
                return Domain.GetDomain(ctx);
            }
            catch (PlatformNotSupportedException ex)
            {
                _logger.Error(ex);
            }
            catch (ActiveDirectoryObjectNotFoundException ex)
            {
                _logger.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Escapes the five characters that are special in LDAP filter values as a backslash plus
        /// two hex digits and leaves all other characters alone, so a*(b) becomes a\2a\28b\29. Null
        /// and empty values are returned unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            var builder = new System.Text.StringBuilder(value.Length);
            foreach (var chr in value)
            {
                switch (chr)
                {
                    case '\\':
                        builder.Append("\\5c");
                        break;
                    case '*':
                        builder.Append("\\2a");
                        break;
                    case '(':
                        builder.Append("\\28");
                        break;
                    case ')':
                        builder.Append("\\29");
                        break;
                    case '\0':
                        builder.Append("\\00");
                        break;
                    default:
                        builder.Append(chr);
                        break;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Throws PlatformNotSupportedException on any OS but Windows, before the
        /// System.DirectoryServices calls run; the LDAP methods do not call it.
        /// </summary>
        private void CheckOS()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new PlatformNotSupportedException();
        }
    }
}
