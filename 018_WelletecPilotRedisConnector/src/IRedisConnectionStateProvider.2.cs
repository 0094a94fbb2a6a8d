/*
 * Contract for adding and removing IRedisConnectionListener instances.
 */
namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisConnectionStateProvider
    {
        void Subscribe(IRedisConnectionListener listener);
        void Unsubscribe(IRedisConnectionListener listener);
    }
}
