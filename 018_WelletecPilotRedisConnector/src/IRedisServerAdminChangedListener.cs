/*
 * Parameterless callback that signals a server admin change, with no payload.
 */
namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisServerAdminChangedListener
    {
        void OnChange();
    }
}
