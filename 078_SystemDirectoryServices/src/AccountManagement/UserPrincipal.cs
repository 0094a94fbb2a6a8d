/*
 * Models a user looked up by identity within a PrincipalContext and exposes that user's security
 * identifier.
 */
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
    public class UserPrincipal
    {
        public UserPrincipal()
        {
        }

        /// <summary>
        /// Returns null for any context and identity, so callers must handle a user that is not
        /// found.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            return null;
        }

        public SecurityIdentifier Sid
        {
            get
            {
                return null;
            }
        }
    }
}
