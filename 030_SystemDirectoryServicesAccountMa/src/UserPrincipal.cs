/*
 * Defines a user class whose lookup method and security identifier both yield null for any input.
 */
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement {
    public class UserPrincipal {
        public UserPrincipal() {
        }

        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue) {
            return null;
        }

        public SecurityIdentifier Sid { get { return null; } }
    }
}
