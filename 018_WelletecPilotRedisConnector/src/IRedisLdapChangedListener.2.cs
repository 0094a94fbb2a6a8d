/*
 * Parameterless callback that signals an LDAP change without carrying change details.
 */
namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisLdapChangedListener
    {
        void OnChange();
    }
}
