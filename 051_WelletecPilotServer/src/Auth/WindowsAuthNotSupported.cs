/*
 * Implements Windows authentication for platforms without Active Directory: both password login
 * and Kerberos context creation throw NotSupportedException.
 */
using System;

namespace Welletec.Pilot.Server.Auth
{
    public class WindowsAuthNotSupported : IWindowsAuth
    {
        public string Auth(string login, string password)
        {
            throw new NotSupportedException("Active Directory authentication is not supported on this platform");
        }

        public IKerberosContext CreateKerberosContext()
        {
            throw new NotSupportedException("Active Directory authentication is not supported on this platform");
        }
    }
}
