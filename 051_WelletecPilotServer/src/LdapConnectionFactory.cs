/*
 * Builds an LdapConnection for a configured server, without connecting it. With SSL enabled and no
 * thumbprint set, the certificate is accepted only if validation reports no policy errors. If a
 * thumbprint is set, the certificate is accepted only on a case-insensitive thumbprint match, and
 * policy errors are not consulted.
 */
using System.Net.Security;
using Welletec.Pilot.Server.Core;
using Novell.Directory.Ldap;

namespace Welletec.Pilot.Server
{
	internal static class LdapConnectionFactory
	{
		public static LdapConnection CreateConnection(ILdapServer ldapServer)
		{
			var connectionOptions = new LdapConnectionOptions();
			if (ldapServer.EnableSsl)
			{
				connectionOptions.ConfigureRemoteCertificateValidationCallback(
				(o, cert, chain, policy) =>
				{
					if (string.IsNullOrEmpty(ldapServer.SslThumbprint))
						return policy == SslPolicyErrors.None;
					var cert2 = cert as System.Security.Cryptography.X509Certificates.X509Certificate2;
					return cert2 != null && string.Compare(cert2.Thumbprint, ldapServer.SslThumbprint, System.StringComparison.InvariantCultureIgnoreCase) == 0;
				}
						).UseSsl();
			}

			var conn = new LdapConnection(connectionOptions);
			if (ldapServer.EnableSsl)
				conn.SecureSocketLayer = true;

			return conn;
		}
	}
}
