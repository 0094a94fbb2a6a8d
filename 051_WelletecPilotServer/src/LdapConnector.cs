/*
 * Opens an LDAP connection to the host and port taken from the server's URL, over TLS when
 * EnableSsl is set. With TLS on, a configured thumbprint pins the server certificate; without one,
 * standard chain validation decides.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.Server.Core;
using Novell.Directory.Ldap;

namespace Welletec.Pilot.Server;

internal static class LdapConnector
{
    public static LdapConnection Connect(ILdapServer ldapServer)
    {
        var opt = new LdapConnectionOptions();
        if (ldapServer.EnableSsl)
        {
            opt.ConfigureRemoteCertificateValidationCallback((_, cert, _, errors) =>
                {
                    if (string.IsNullOrEmpty(ldapServer.SslThumbprint))
                        return errors == SslPolicyErrors.None;

                    // When a thumbprint is set, SSL policy errors are not consulted: only a
                    // case-insensitive thumbprint match accepts the certificate.
                    if (cert is X509Certificate2 cert2
                        && string.Compare(cert2.Thumbprint, ldapServer.SslThumbprint, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return true;
                    }
                    return false;
                })
                .UseSsl();
        }

        var conn = new LdapConnection(opt);
        if (ldapServer.EnableSsl)
        {
            conn.SecureSocketLayer = true;
        }

        var uri = new Uri(ldapServer.Url);
        conn.Connect(uri.Host, uri.Port);
        return conn;
    }
}
