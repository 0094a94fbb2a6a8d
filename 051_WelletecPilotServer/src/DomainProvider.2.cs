/*
 * Looks up user accounts in two kinds of directory: Active Directory domains through the Windows
 * directory services, and a configured LDAP server through the LDAP library. The AD path lists the
 * reachable domains, opens one by name with GetDomainSafe, searches it with a filter built from
 * the attribute mapping, and turns each result into an AdUser or DomainUser. The LDAP path builds
 * a filter from the configured attribute names and binds inside a connection lent by _ldapAuth. It
 * then picks a plain or VLV search strategy and maps each entry into an LdapUser. Every
 * caller-supplied search value goes through EscapeLdapFilterValue before it enters a filter, and
 * the public AD methods refuse to run off Windows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using log4net;
using Novell.Directory.Ldap;
using AccountStates = Welletec.Pilot.DataClasses.AccountStates;
using IADAttributesMapping = Welletec.Pilot.Server.Core.IADAttributesMapping;
using IADAttributesMappingManager = Welletec.Pilot.Server.Core.IADAttributesMappingManager;
using ILdapServer = Welletec.Pilot.Server.Core.ILdapServer;
using Parameters = Welletec.Pilot.Server.Core.Parameters;

namespace Welletec.Pilot.Server
{

    class DomainProvider : IDomainInfoProvider
    {
        /// <summary>
        /// Attribute names and userAccountControl bit flags used by the AD code; DomainUser tests
        /// the flags with bitwise AND.
        /// </summary>
        private static class Resource
        {
            public const string AD_DESCRIPTION = "description";
            public const string OBJECT_SID = "objectSid";
            #region UserProperties
            public const int ACCOUNTDISABLE = 2;
            public const int LOCKOUT = 16;
            public const int NORMAL_ACCOUNT = 512;
            #endregion
        }

        #region PrivateFields
        private readonly ILog _logger = LogManager.GetLogger(typeof(DomainProvider));
        /// <summary>
        /// GetLdapServer is called on each LDAP request and the result is not kept in a field here.
        /// </summary>
        private readonly ILdapConfiguration _ldapConfiguration;
        private readonly ILdapAuth _ldapAuth;
        private readonly IADAttributesMappingManager _iadAttributesMappingManager;
        #endregion
        public DomainProvider(ILdapConfiguration ldapConfiguration, ILdapAuth ldapAuth, IADAttributesMappingManager iadAttributesMappingManager)
        {
            _ldapConfiguration = ldapConfiguration;
            _ldapAuth = ldapAuth;
            _iadAttributesMappingManager = iadAttributesMappingManager;
        }

        /// <summary>
        /// Collects the names of every domain in the current forest, plus the target names of all
        /// trusts of the current domain and of the forest; the HashSet drops duplicates. Because
        /// this is an iterator, CheckOS and the domain check run only when enumeration starts. All
        /// names are gathered before the first one is yielded. A downed domain controller or a
        /// failed directory operation gives an empty sequence.
        /// </summary>
        public IEnumerable<string> GetDomains()
        {
            CheckOS();
            if (!DomainHelper.IsInDomain())
            {
                throw new Welletec.Pilot.DataClasses.PilotServerException("Domain controllers not available");
            }
            var domains = new HashSet<string>();
            try
            {
                // The forest and domain objects are disposed before any name is yielded, since
                // yielding happens after the try block.
                using (var forest = Forest.GetCurrentForest())
                {
                    using (Domain currentDomain = Domain.GetCurrentDomain())
                    {
                        foreach (Domain domain in forest.Domains)
                        {
                            domains.Add(domain.Name);
                        }
                        foreach (TrustRelationshipInformation domain in currentDomain.GetAllTrustRelationships())
                        {
                            domains.Add(domain.TargetName);
                        }
                        foreach (TrustRelationshipInformation domain in forest.GetAllTrustRelationships())
                        {
                            domains.Add(domain.TargetName);
                        }
                    }
                }
            }
            catch (ActiveDirectoryServerDownException) { yield break; }
            catch (ActiveDirectoryOperationException) { yield break; }
            foreach (var domain in domains)
            {
                yield return domain;
            }
        }

        /// <summary>
        /// Searches one AD domain for people whose account name, full name or mail starts with
        /// searchRequest, or returns every person when it is null or empty. A domain that cannot be
        /// opened yields nothing rather than throwing. The domain, entry, searcher and result
        /// collection stay open until enumeration finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerable<AdUser> GetAdUsers(string domainName, string searchRequest)
        {
            CheckOS();
            var iadAttributesMapping = _iadAttributesMappingManager.GetADAttributesMapping();
            using (var domain = GetDomainSafe(domainName))
            {
                if (domain is null) yield break;
                using (var entry = domain.GetDirectoryEntry())
                {
                    using (var searcher = new DirectorySearcher(entry))
                    {
                        var escapedRequest = EscapeLdapFilterValue(searchRequest);
                        // Example: searchRequest a*b with mapped names A, F and M escapes to a\2ab
                        // and gives (|(A=a\2ab*)(F=a\2ab*)(M=a\2ab*)), so each attribute is
                        // matched by prefix and the user's star is taken literally.
                        var searchCriteria = string.IsNullOrEmpty(searchRequest) ? string.Empty : $"(|({iadAttributesMapping.AccountName}={escapedRequest}*)({iadAttributesMapping.FullName}={escapedRequest}*)({iadAttributesMapping.Mail}={escapedRequest}*))";
                        searcher.Filter = "(&(objectClass=user)(objectCategory=person)" + searchCriteria +")";
                        // A non-zero page size makes the searcher fetch results page by page, so
                        // more entries than the server's per-query limit can come back.
                        searcher.PageSize = 1000;
                        searcher.PropertiesToLoad.AddRange(new[]
                        {
                            iadAttributesMapping.AccountName,
                            iadAttributesMapping.DistinguishedName,
                            iadAttributesMapping.FullName,
                            Resource.OBJECT_SID,
                            iadAttributesMapping.Mail,
                            iadAttributesMapping.Phone,
                        });
                        // DisplayName is optional in the mapping and is requested only when
                        // configured; when it is not, GetPropertyValue returns null for it.
                        if (!String.IsNullOrEmpty(iadAttributesMapping.DisplayName))
                        {
                            searcher.PropertiesToLoad.Add(iadAttributesMapping.DisplayName);
                        }
                        using (var results = searcher.FindAll())
                        {
                            foreach (SearchResult result in results)
                            {
                                // Entries without an account name or objectSid are skipped instead
                                // of being returned half-filled.
                                var login = GetPropertyValue<string>(result, iadAttributesMapping.AccountName);
                                if (login is null) continue;
                                var sidBytes = GetPropertyValue<byte[]>(result, Resource.OBJECT_SID);
                                if (sidBytes is null) continue;
                                // Converts the binary SID into its S-1-... string form.
                                var sid = new SecurityIdentifier(sidBytes, 0).ToString();
                                var distinguishedName = GetPropertyValue<string>(result, iadAttributesMapping.DistinguishedName);
                                var displayName = GetPropertyValue<string>(result, iadAttributesMapping.DisplayName);
                                var fullName = GetPropertyValue<string>(result, iadAttributesMapping.FullName);
                                var email = GetPropertyValue<string>(result, iadAttributesMapping.Mail);
                                var phone = GetPropertyValue<string>(result, iadAttributesMapping.Phone);

                                var user = new AdUser()
                                {
                                    Sid = sid,
                                    Name = login,
                                    DisplayName = displayName,
                                    FullName = fullName,
                                    Email = email,
                                    Phone = phone,
                                };
                                // Org units come from the OU components of the distinguished name,
                                // outermost first.
                                user.OrgUnits.AddRange(ParseOrgUnits(distinguishedName));
                                yield return user;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the AD user with the given SID string. With a domain name, only that domain is
        /// searched. Without one, the domains from GetDomains are tried in turn, domains that
        /// cannot be opened are skipped, and the first match is returned. Returns null when nothing
        /// matches.
        /// </summary>
        public DomainUser GetAdUser(string sid, string domainName = null)
        {
            CheckOS();
            if (string.IsNullOrEmpty(domainName))
            {
                foreach (var domain in GetDomains())
                {
                    // Each opened domain is disposed before the loop moves on or returns.
                    using (var currentDomain = GetDomainSafe(domain))
                    {
                        if (currentDomain == null) continue;
                        var user = GetAdUserFromDomain(sid, currentDomain);
                        if (user == null) continue;
                        return user;
                    }
                }
                return null;
            }
            using (var domain = GetDomainSafe(domainName))
            {
                return domain != null ? GetAdUserFromDomain(sid, domain) : null;
            }
        }
        /// <summary>
        /// Searches the LDAP server for users whose login, position, full name or mail starts with
        /// searchRequest. An empty request adds no clause, so any configured server filter becomes
        /// the whole filter.
        /// </summary>
        public async Task<IEnumerable<LdapUser>> GetLdapUsersAsync(string searchRequest)
        {
            var paramaters = _ldapConfiguration.GetLdapServer().Parameters;
            var escapedRequest = EscapeLdapFilterValue(searchRequest);

            string searchString = string.IsNullOrEmpty(searchRequest)
            ? string.Empty
            : $"(|({paramaters.Login}={escapedRequest}*)({paramaters.Position}={escapedRequest}*)({paramaters.FullName}={escapedRequest}*)({paramaters.Mail}={escapedRequest}*))";

            return await SearchUsersAsync(searchString);
        }
        /// <summary>
        /// Looks up one LDAP user by exact login value; escaping makes wildcards in uid match
        /// literally, and null comes back when no entry qualifies.
        /// </summary>
        public async Task<LdapUser> GetLdapUserAsync(string uid)
        {
            var parameters = _ldapConfiguration.GetLdapServer().Parameters;
            string searchString = $"({parameters.Login}={EscapeLdapFilterValue(uid)})";

            return (await SearchUsersAsync(searchString)).FirstOrDefault();
        }

        /// <summary>
        /// Runs one LDAP search inside a connection supplied by _ldapAuth. It binds with the
        /// configured account and ANDs the caller's filter with the server's configured filter.
        /// Each returned entry is mapped into an LdapUser, and entries rejected by FillLdapUserInfo
        /// are dropped.
        /// </summary>
        private async Task<IEnumerable<LdapUser>> SearchUsersAsync(string filter)
        {
            var ldapServer = _ldapConfiguration.GetLdapServer();

            return await _ldapAuth.UseConnectionAsync(async (LdapConnection connection) =>
            {
                await connection.BindAsync(ldapServer.UserId, ldapServer.GetPassword());

                // Example: filter (uid=x) with a configured (objectClass=person) becomes
                // (&(uid=x)(objectClass=person)).
                if (!string.IsNullOrEmpty(ldapServer.Parameters.Filter))
                    filter = $"(&{filter}{ldapServer.Parameters.Filter})";

                var url = HttpUtility.UrlDecode(new Uri(ldapServer.Url).Segments[1]);

                // UseVlv selects a sorted, paged virtual-list-view search; otherwise one plain
                // search capped at MaxSearchResults is made.
                ILdapSearchStrategy searchStrategy = ldapServer.UseVlv ? new VlvLdapSearchStrategy() : new SimpleLdapSearchStrategy();
                // Attribute names that are not configured are removed, so the request lists only
                // real attributes.
                var attributesRequested = new[] {
                        ldapServer.Parameters.FullName,
                        ldapServer.Parameters.DisplayName,
                        ldapServer.Parameters.Login,
                        ldapServer.Parameters.Mail,
                        ldapServer.Parameters.Phone,
                        ldapServer.Parameters.AccountLock,
                        ldapServer.Parameters.DistinguishedName,
                        ldapServer.Parameters.Position
                    }.Where(x => !string.IsNullOrEmpty(x)).ToArray();

                var result = new List<LdapUser>();
                var ldapEntries = await searchStrategy.SearchAsync(connection, url, filter, attributesRequested, (int)ldapServer.Parameters.Scope, ldapServer.Parameters.MaxSearchResults);
                foreach (var entry in ldapEntries)
                {
                    var user = new LdapUser();
                    if (FillLdapUserInfo(entry, user))
                    {
                        result.Add(user);
                    }
                }

                return result;
            });
        }

        /// <summary>
        /// Copies the mapped attributes of an entry into user. It returns false, leaving user
        /// partly filled, when the entry has no full name; such entries are left out of search
        /// results. A present AccountLock value parsing as true gives Blocked. Any other present
        /// value, such as false or non-boolean text, gives Active. A missing attribute gives
        /// Unknown.
        /// </summary>
        private bool FillLdapUserInfo(LdapEntry entry, LdapUser user)
        {
            var parameters = _ldapConfiguration.GetLdapServer().Parameters;
            LdapAttributeSet attributeSet = entry.GetAttributeSet();
            user.FullName = attributeSet.GetAttributeSafe(parameters.FullName)?.StringValue;

            if (string.IsNullOrEmpty(user.FullName))
            {
                return false;
            }

            if (!String.IsNullOrEmpty(parameters.DisplayName))
            {
                user.DisplayName = attributeSet.GetAttributeSafe(parameters.DisplayName)?.StringValue;
            }
            user.UidLogin = attributeSet.GetAttributeSafe(parameters.Login)?.StringValue;
            if (!String.IsNullOrEmpty(parameters.Mail))
            {
                user.Email = attributeSet.GetAttributeSafe(parameters.Mail)?.StringValue;
            }
            if (!String.IsNullOrEmpty(parameters.Phone))
            {
                user.Phone = attributeSet.GetAttributeSafe(parameters.Phone)?.StringValue;
            }

            var accountLockValue = attributeSet.GetAttributeSafe(parameters.AccountLock)?.StringValue;

            var dn = entry.Dn;
            var distinguishedName = attributeSet.GetAttributeSafe(parameters.DistinguishedName)?.StringValue;

            // The configured DN attribute wins when present and non-empty; otherwise the entry's
            // own DN is used.
            user.UidDn = string.IsNullOrEmpty(distinguishedName) ? dn : distinguishedName;

            if (accountLockValue != null)
            {
                user.AccountState = bool.TryParse(accountLockValue, out var locked) && locked ? AccountStates.Blocked : AccountStates.Active;
            }
            else
            {
                user.AccountState = AccountStates.Unknown;
            }

            var position = attributeSet.GetAttributeSafe(parameters.Position);
            // All values of a multi-valued position attribute become one org unit; values X and Y
            // give "X, Y".
            if (position is not null)
                user.OrgUnits.Add(string.Join(", ", position.StringValueArray));

            return true;
        }

        /// <summary>
        /// Returns the first value of a property, or null in four cases: the name is empty, the
        /// result is null, the property is absent or empty, or the first value is not a T, since
        /// the as cast does not throw.
        /// </summary>
        private static T GetPropertyValue<T>(SearchResult result, string propertyName)
            where T : class
        {
            if (string.IsNullOrEmpty(propertyName))
                return null;
            if (result != null)
            {
                var propValueCollection = result.Properties[propertyName];
                if (propValueCollection == null || propValueCollection.Count == 0)
                    return null;
                return propValueCollection[0] as T;
            }
            return null;
        }

        /// <summary>
        /// Replaces the five characters with special meaning in an LDAP filter value by a backslash
        /// and two hex digits; a*(b becomes a\2a\28b. Null and empty input are returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            var builder = new StringBuilder(value.Length);
            foreach (var ch in value)
            {
                switch (ch)
                {
                    case '\\': builder.Append("\\5c"); break;
                    case '*': builder.Append("\\2a"); break;
                    case '(': builder.Append("\\28"); break;
                    case ')': builder.Append("\\29"); break;
                    case '\0': builder.Append("\\00"); break;
                    default: builder.Append(ch); break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Keeps only OU components, matched case-insensitively, and reverses them;
        /// CN=u1,OU=Sales,OU=Europe,DC=corp yields Europe then Sales.
        /// </summary>
        private IEnumerable<string> ParseOrgUnits(string distinguishedName)
        {
            return ParseDistinguishedName(distinguishedName)
                .Where(x => String.Compare(x.Key, "OU", StringComparison.InvariantCultureIgnoreCase) == 0)
                .Reverse()
                .Select(x => x.Value);
        }

        /// <summary>
        /// Splits a distinguished name into name/value pairs in order, one character at a time. An
        /// equals sign switches from collecting the name to collecting the value, and an unescaped
        /// comma closes a pair. A backslash copies itself and the next character into the value, so
        /// escaped commas stay inside it. OU=A\,B,DC=c gives (OU, A\,B) and (DC, c). Empty input
        /// gives an empty list.
        /// </summary>
        public static List<KeyValuePair<string, string>> ParseDistinguishedName(string input)
        {
            var pos = 0;
            var nOut = 0;
            var vOut = 0;
            // Buffers for the current name and value; nOut and vOut are their used lengths and are
            // reset after each pair.
            var newName = new char[50];
            var newVal = new char[200];
            var nameTag = true;

            var result = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(input))
            {
                return result;
            }

            while (pos < input.Length)
            {
                var ch = input[pos++];
                switch (ch)
                {
                    case '=':
                        nameTag = false;
                        break;

                    case ',':
                        nameTag = true;
                        var name = new string(newName).Substring(0, nOut);
                        var value = new string(newVal).Substring(0, vOut);
                        result.Add(new KeyValuePair<string, string>(name, value));
                        nOut = vOut = 0;

                        break;
                    case '\\':
                        newVal[vOut++] = ch;
                        newVal[vOut++] = input[pos++];
                        break;

                    default:
                        if (nameTag)
                        {
                            newName[nOut++] = ch;
                        }
                        else
                        {
                            newVal[vOut++] = ch;
                        }
                        break;
                }
            }

            {
                // The final pair is added here because no trailing comma closes it inside the
                // loop.
                var name = new string(newName).Substring(0, nOut);
                var value = new string(newVal).Substring(0, vOut);
                result.Add(new KeyValuePair<string, string>(name, value));
            }

            return result;
        }

        /// <summary>
        /// Builds a DomainUser from an AD search result, reading the first value of the account
        /// name and objectSid. userAccountControl defaults to NORMAL_ACCOUNT when absent, so such
        /// an account reads as enabled, not locked and normal. 514 (512|2) reads as disabled and
        /// normal, and 528 (512|16) as locked out. Full name, display name and description fall
        /// back to empty strings, while email and phone stay null when missing.
        /// </summary>
        private static DomainUser DomainUser(SearchResult result, IADAttributesMapping iadAttributesMapping)
        {
            string accountName = result.Properties[iadAttributesMapping.AccountName][0].ToString();
            var objectSid = (byte[])result.Properties[Resource.OBJECT_SID][0];
            var userAccountControl = Resource.NORMAL_ACCOUNT;
            if (result.Properties.Contains(iadAttributesMapping.AccountControl) && result.Properties[iadAttributesMapping.AccountControl].Count > 0)
            {
                userAccountControl = (int)result.Properties[iadAttributesMapping.AccountControl][0];
            }

            bool isDisabled = Convert.ToBoolean(userAccountControl & Resource.ACCOUNTDISABLE);
            bool isLockOut = Convert.ToBoolean(userAccountControl & Resource.LOCKOUT);
            bool isNormalAccount = Convert.ToBoolean(userAccountControl & Resource.NORMAL_ACCOUNT);
            var fullName = string.Empty;
            if (result.Properties.Contains(iadAttributesMapping.FullName) && result.Properties[iadAttributesMapping.FullName].Count > 0)
            {
                fullName = result.Properties[iadAttributesMapping.FullName][0].ToString();
            }
            var displayName = string.Empty;
            if (result.Properties.Contains(iadAttributesMapping.DisplayName) && result.Properties[iadAttributesMapping.DisplayName].Count > 0)
            {
                displayName = result.Properties[iadAttributesMapping.DisplayName][0].ToString();
            }
            var description = string.Empty;
            if (result.Properties.Contains(Resource.AD_DESCRIPTION) && result.Properties[Resource.AD_DESCRIPTION].Count > 0)
            {
                description = result.Properties[Resource.AD_DESCRIPTION][0].ToString();
            }
            var securityIdentifier = new SecurityIdentifier(objectSid, 0);
            // Translating the SID gives the DOMAIN\name form stored as AccountName, next to the
            // bare account name taken from the search.
            var account = (NTAccount)securityIdentifier.Translate(typeof(NTAccount));
            var email = GetPropertyValue<string>(result, iadAttributesMapping.Mail);
            var phone = GetPropertyValue<string>(result, iadAttributesMapping.Phone);
            return new DomainUser
            {
                Sid = securityIdentifier.ToString(),
                SmAccountName = accountName,
                AccountName = account.ToString(),
                IsDisabled = isDisabled,
                IsLockout = isLockOut,
                IsNormalAccount = isNormalAccount,
                FullName = fullName,
                DisplayName = displayName,
                Description = description,
                Email = email,
                Phone = phone
            };
        }

        /// <summary>
        /// Searches one domain for the object whose objectSid equals the given SID string. Only the
        /// configured mapped attributes are loaded. The first hit goes to DomainUser, and null is
        /// returned when nothing matches.
        /// </summary>
        private DomainUser GetAdUserFromDomain(string sid, Domain domain)
        {
            var iadAttributesMapping = _iadAttributesMappingManager.GetADAttributesMapping();
            using (var entry = domain.GetDirectoryEntry())
            {
                using (var searcher = new DirectorySearcher(entry))
                {
                    searcher.Filter = "(objectSid=" + EscapeLdapFilterValue(sid) + ")";
                    searcher.PropertiesToLoad.AddRange(new[]
                        {
                            iadAttributesMapping.AccountName,
                            iadAttributesMapping.FullName,
                            iadAttributesMapping.DisplayName,
                            Resource.AD_DESCRIPTION,
                            iadAttributesMapping.AccountControl,
                            Resource.OBJECT_SID,
                            iadAttributesMapping.Mail,
                            iadAttributesMapping.Phone
                        }.Where(x => !String.IsNullOrEmpty(x))
                        .ToArray()
                       );
                    var result = searcher.FindOne();
                    if (result == null)
                    {
                        _logger.Debug($"search.FindOne() = null");
                        _logger.Debug($"Return null");
                        return null;
                    }

                    if ((!result.Properties.Contains(iadAttributesMapping.AccountName)
                            && result.Properties[iadAttributesMapping.AccountName].Count == 0))
                    {
                        _logger.Debug($"First condition = TRUE");
                        _logger.Debug($"Return null");
                        return null;
                    }

                    if (!result.Properties.Contains(Resource.OBJECT_SID) && result.Properties[Resource.OBJECT_SID].Count == 0)
                    {
                        _logger.Debug($"Second condition = TRUE");
                        _logger.Debug($"Return null");
                        return null;
                    }

                    return DomainUser(result, iadAttributesMapping);
                }
            }
        }

        /// <summary>
        /// Opens a domain by name. Running off Windows or a domain that cannot be found is logged
        /// and returns null; any other exception reaches the caller.
        /// </summary>
        private Domain GetDomainSafe(string domainMame)
        {
            try
            {
                return Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainMame));
            }
            catch (PlatformNotSupportedException e)
            {
                _logger.Error(e);
                return null;
            }
            catch (ActiveDirectoryObjectNotFoundException e)
            {
                _logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Guard at the start of each public AD method, throwing PlatformNotSupportedException on
        /// any other operating system.
        /// </summary>
        private void CheckOS()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new PlatformNotSupportedException();
        }
    }

    static class LdapAttributeSetExtensions
    {
        /// <summary>
        /// Returns null instead of calling GetAttribute when the set lacks the name; with ?. at the
        /// call sites, a missing attribute becomes a null string.
        /// </summary>
        public static LdapAttribute GetAttributeSafe(this LdapAttributeSet set, string name)
        {
            if (!set.ContainsKey(name))
            {
                return null;
            }
            return set.GetAttribute(name);
        }
    }
}
