// Stand-in for Novell.Directory.Ldap.LdapConnectionOptions (the Novell LDAP library, not served
// by any registry). It only records the SSL choice and the certificate check, which
// LdapConnection hands on to System.DirectoryServices.Protocols.
using System.Net.Security;

namespace Novell.Directory.Ldap
{
    public class LdapConnectionOptions
    {
        internal bool Ssl { get; private set; }

        internal RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; private set; }

        public LdapConnectionOptions UseSsl()
        {
            Ssl = true;
            return this;
        }

        public LdapConnectionOptions ConfigureRemoteCertificateValidationCallback(RemoteCertificateValidationCallback callback)
        {
            RemoteCertificateValidationCallback = callback;
            return this;
        }
    }
}
