using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector.gRPC
{
    /// <summary>
    /// Gives the stores and managers the one multiplexer of the process. Multiplexer is null until
    /// the holder has been initialized.
    /// </summary>
    public interface IRedisConnectionMultiplexerHolder
    {
        IConnectionMultiplexer Multiplexer { get; }
    }
}
