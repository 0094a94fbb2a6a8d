using System;
using System.Threading.Tasks;
using log4net;
using Novell.Directory.Ldap;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Auth
{
    /// <summary>
    /// Checks a login against the LDAP server of the configuration by a simple bind with the
    /// user's distinguished name. Every call opens its own connection, so calls may run at once.
    /// </summary>
    class LdapAuth : ILdapAuth
    {
        /// <summary>
        /// LDAP result code invalidCredentials (RFC 4511).
        /// </summary>
        private const int INVALID_CREDENTIALS = 49;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(LdapAuth));
        private readonly ILdapConfiguration _ldapConfiguration;

        public LdapAuth(ILdapConfiguration ldapConfiguration)
        {
            _ldapConfiguration = ldapConfiguration;
        }

        /// <summary>
        /// False when the server refuses the credentials. An empty DN or password is refused
        /// without asking the server, since the bind would be anonymous. Other directory errors
        /// (server unreachable, not configured) are thrown.
        /// </summary>
        public async Task<bool> AuthAsync(string uidDn, string password)
        {
            if (string.IsNullOrEmpty(uidDn) || string.IsNullOrEmpty(password))
                return false;

            using (var connection = Connect())
            {
                try
                {
                    await connection.BindAsync(uidDn, password);
                    return true;
                }
                catch (LdapException e) when (e.ResultCode == INVALID_CREDENTIALS)
                {
                    Logger.Info($"LDAP bind refused for {uidDn}: {e.LdapErrorMessage ?? e.Message}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Lends a connection to the configured server, not yet bound; it is closed when the action
        /// ends.
        /// </summary>
        public async Task<T> UseConnectionAsync<T>(Func<LdapConnection, Task<T>> action)
        {
            using (var connection = Connect())
            {
                return await action(connection);
            }
        }

        private LdapConnection Connect()
        {
            var ldapServer = _ldapConfiguration.GetLdapServer();
            if (ldapServer == null || string.IsNullOrEmpty(ldapServer.Url))
                throw new PilotServerException("LDAP server is not configured");
            return LdapConnector.Connect(ldapServer);
        }
    }
}
