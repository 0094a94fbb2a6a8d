/*
 * LDAP server settings with startup initialisation and disposal. SetLdapServer takes the URL, SSL
 * flag, thumbprint, VLV flag, user, password and parameters. GetLdapServer returns an ILdapServer.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.gRPC;
using Novell.Directory.Ldap;

namespace Welletec.Pilot.Server
{
    public interface ILdapConfiguration : IStartupInitializable, IDisposable
    {
        void SetLdapServer(string url, bool enableSsl, string sslThumbprint, bool useVlv, string user, string password, LdapParameters ldapParameters);
        ILdapServer GetLdapServer();
    }
}
