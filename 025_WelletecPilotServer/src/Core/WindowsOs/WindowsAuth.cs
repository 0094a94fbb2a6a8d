/*
 * Checks a domain login and password against Active Directory and returns the user's SID as a
 * string. Auth first validates the credentials through a domain PrincipalContext, then finds the
 * account in the directory by the attribute that the injected mapping manager names, and converts
 * its binary objectSid. CreateKerberosContext returns a new KerberosContext on each call for
 * single sign-on.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using System.Text;

namespace Welletec.Pilot.Server.Core.WindowsOs
{
    public class WindowsAuth : IWindowsAuth
    {
        private readonly IADAttributesMappingManager _iadAttributesMappingManager;

        public WindowsAuth(IADAttributesMappingManager iadAttributesMappingManager)
        {
            _iadAttributesMappingManager = iadAttributesMappingManager;
        }

        public string Auth(string login, string password)
        {
            // Empty input is rejected before any network call.
            if (string.IsNullOrEmpty(login))
                throw new InvalidCredentialsException("login is empty");
            if (string.IsNullOrEmpty(password))
                throw new InvalidCredentialsException("password is empty");

            // A login with no domain part is rejected here.
            if (!ParseLogin(login, out var domainName, out var userName))
                throw new InvalidCredentialsException("login " + login + " is incorrect");

            using (var context = new PrincipalContext(ContextType.Domain, domainName))
            {
                // Negotiate lets the domain choose Kerberos or NTLM; a false result becomes
                // InvalidCredentialsException wrapping an access-denied cause.
                var res = context.ValidateCredentials(userName, password, ContextOptions.Negotiate);
                if (!res)
                    throw new InvalidCredentialsException(
                        "Authentication via domain failed",
                        new PilotSecurityAccessDeniedException("The user name or password is incorrect"));
            }

            // The directory lookup runs only after validation succeeds; the three directory
            // objects are disposed in reverse order.
            using (var domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName)))
            using (var de = domain.GetDirectoryEntry())
            using (var searcher = new DirectorySearcher(de))
            {
                var accountAttribute = _iadAttributesMappingManager.GetADAttributesMapping().AccountName;
                // The user name is escaped, but the attribute name from the mapping is inserted as
                // it stands.
                searcher.Filter = "(&(objectClass=user)(objectCategory=person)(" + accountAttribute + "=" + EscapeLdapFilterValue(userName) + "))";
                searcher.PageSize = 1;
                // Only objectSid is fetched, since nothing else from the entry is used.
                searcher.PropertiesToLoad.Add("objectSid");
                var result = searcher.FindOne();
                if (result == null)
                    throw new PilotSecurityAccessDeniedException("Unable to find user by " + accountAttribute + "=" + userName);
                var sidBinary = GetPropertyValue<Byte[]>(result, "objectSid");
                if (sidBinary == null)
                    throw new PilotSecurityAccessDeniedException("objectSid is empty " + searcher.Filter);

                // Offset 0 reads the SID from the start of the byte array; ToString gives the
                // familiar S-1-... text form.
                var sid = new SecurityIdentifier(sidBinary, 0);
                return sid.ToString();
            }
        }

        public IKerberosContext CreateKerberosContext()
        {
            return new KerberosContext();
        }

        private static bool ParseLogin(string login, out string domainName, out string userName)
        {
            // The backslash form is checked first, so it wins over any @ in the login. Only the
            // first two pieces are kept: for a\b\c the domain is a and the user is b.
            if (login.Contains("\\"))
            {
                var nameArr = login.Split('\\');
                domainName = nameArr[0];
                userName = nameArr[1];
                return true;
            }
            if (login.Contains("@"))
            {
                var nameArr = login.Split('@');
                domainName = nameArr[1];
                userName = nameArr[0];
                return true;
            }

            domainName = null;
            userName = null;
            return false;
        }

        /// <summary>
        /// Replaces each character that has special meaning in LDAP filters with a backslash and
        /// its two-digit hex code, so the value is matched literally and not read as filter syntax;
        /// a*b becomes a\2ab. Every other character is copied unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            var builder = new StringBuilder();
            foreach (var c in value)
            {
                switch (c)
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
                        builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns null when the result is null, the property has no values, or the first value is
        /// not a T; values after the first are ignored.
        /// </summary>
        private static T GetPropertyValue<T>(SearchResult result, string propertyName) where T : class
        {
            if (result != null)
            {
                var resultCollection = result.Properties[propertyName];
                if (resultCollection.Count == 0)
                    return null;
                return resultCollection[0] as T;
            }
            return null;
        }
    }
}
