/*
 * Callback through which a stream or channel hands over each received item.
 */
namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisListener<in T>
    {
        void Notify(T notification);
    }
}
