// Stand-in for Novell.Directory.Ldap.LdapException (the Novell LDAP library, not served by any
// registry). Errors raised by System.DirectoryServices.Protocols are carried in it, with the
// LDAP result code and the server's message.
using System;

namespace Novell.Directory.Ldap
{
    public class LdapException : Exception
    {
        public LdapException(string message, int resultCode, string serverMessage, Exception innerException)
            : base(message, innerException)
        {
            ResultCode = resultCode;
            LdapErrorMessage = serverMessage;
        }

        public int ResultCode { get; }

        public string LdapErrorMessage { get; }
    }
}
