/*
 * Publish/subscribe channel for T items; IsListening reports whether the channel subscription is
 * active.
 */
namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisPubSub<T>
    {
        void Publish(T item);
        void Subscribe(IRedisListener<T> redisListener);
        void UnSubscribe(IRedisListener<T> redisListener);
        string ChannelName { get; }
        bool IsListening { get; }
    }
}
