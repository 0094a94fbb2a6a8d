/*
 * Append-only stream of T; listeners registered with Subscribe receive entries read from it.
 */
namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisStream<T>
    {
        void Push(T item);
        void Subscribe(IRedisListener<T> listener);
        void UnSubscribe(IRedisListener<T> listener);

        bool IsListening { get; }
        string StreamName { get; }
    }
}
