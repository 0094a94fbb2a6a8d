using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Authentication
{
    /// <summary>
    /// Checks a sign-in by the kind of account: one with an LDAP distinguished name binds to the
    /// directory, one with a SID signs in through the Windows domain, any other account is checked
    /// against its stored password hash. Each way must be enabled in the server's authentication
    /// mode. On success the security context takes the user; every failure throws.
    /// </summary>
    internal static class AuthMethods
    {
        private const string IncorrectCredentials = "The user name or password is incorrect";

        public static async Task AuthAsync<T>(T user, string password, ISecurityContext securityContext, ILdapAuth ldapAuth, IWindowsAuth winAuth,
            IValidatePassword<T> passwordValidator, AuthenticationMode availableAuthenticationMode) where T : IAuthUser
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            // An empty password is refused for every kind of account: an LDAP bind with an empty
            // password would be taken as an anonymous bind.
            if (string.IsNullOrEmpty(password))
                throw new InvalidCredentialsException(IncorrectCredentials);

            if (!string.IsNullOrEmpty(user.UidDn))
            {
                Demand(availableAuthenticationMode, AuthenticationMode.Ldap);
                if (ldapAuth == null)
                    throw new AuthenticationModeForbiddenException("LDAP authentication is not available");
                if (!await ldapAuth.AuthAsync(user.UidDn, password))
                    throw new InvalidCredentialsException(IncorrectCredentials);
            }
            else if (!string.IsNullOrEmpty(user.Sid))
            {
                Demand(availableAuthenticationMode, AuthenticationMode.Ad);
                if (winAuth == null)
                    throw new AuthenticationModeForbiddenException("Active Directory authentication is not available");
                // Auth throws when the domain refuses the credentials; the SID it returns must be
                // the one the account was registered with.
                var sid = winAuth.Auth(user.Login, password);
                if (!string.Equals(sid, user.Sid, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidCredentialsException(IncorrectCredentials);
            }
            else
            {
                Demand(availableAuthenticationMode, AuthenticationMode.Pilot);
                if (passwordValidator == null)
                    throw new ArgumentNullException(nameof(passwordValidator));
                if (!await passwordValidator.ValidateAsync(user, password))
                    throw new InvalidCredentialsException(IncorrectCredentials);
            }

            securityContext?.Impersonate(user);
        }

        private static void Demand(AuthenticationMode available, AuthenticationMode required)
        {
            if ((available & required) != required)
                throw new AuthenticationModeForbiddenException($"{required} authentication is not allowed on this server");
        }
    }
}
