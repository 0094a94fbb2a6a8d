/*
 * Wraps another ILdapAuth and forwards each Auth call to it, one thread at a time.
 */
namespace Welletec.Pilot.Server
{
    internal class LdapAuthThreadSafe : ILdapAuth
    {
        private readonly ILdapAuth _ldapAuth;
        
        private readonly object _locker = new object(); 
        
        public LdapAuthThreadSafe(ILdapAuth ldapAuth)
        {
            _ldapAuth = ldapAuth;
        }
        public bool Auth(string uidDn, string password)
        {
            // The lock belongs to this wrapper alone, so two wrappers around one inner instance
            // don't block each other.
            lock (_locker)
            {
                return _ldapAuth.Auth(uidDn, password);
            }
        }
    }
}
