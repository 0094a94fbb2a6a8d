/*
 * Authenticates against LDAP by DN and password, and runs a caller's asynchronous function on an
 * LdapConnection.
 */
using System;
using System.Threading.Tasks;
using Novell.Directory.Ldap;

namespace Welletec.Pilot.Server
{
    public interface ILdapAuth
    {
        Task<bool> AuthAsync(string uidDn, string password);
        Task<T> UseConnectionAsync<T>(Func<LdapConnection, Task<T>> action);
    }
}
