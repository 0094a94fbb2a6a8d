/*
 * Adds a lookup on an LDAP attribute set that returns null when no attribute has the given name.
 */
namespace Welletec.Pilot.Server
{
    using Novell.Directory.Ldap;

    internal static class LdapAttributeSetExtensions
    {
        public static LdapAttribute GetAttributeSafe(this LdapAttributeSet set, string name)
        {
            return set.ContainsKey(name) ? set.GetAttribute(name) : null;
        }
    }
}
