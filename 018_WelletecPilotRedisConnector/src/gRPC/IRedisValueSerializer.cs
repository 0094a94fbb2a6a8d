namespace Welletec.Pilot.RedisConnector.gRPC
{
    /// <summary>
    /// Turns the records the stores keep into the bytes written to Redis and back.
    /// </summary>
    public interface IRedisValueSerializer
    {
        byte[] Serialize<T>(T value);

        T Deserialize<T>(byte[] bytes);
    }
}
