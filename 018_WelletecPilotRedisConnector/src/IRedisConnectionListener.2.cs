/*
 * Listener that RedisManagerFactory calls when a multiplexer's connection is judged lost or
 * restored.
 */
namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisConnectionListener
    {
        void OnConnectionLost();
        void OnConnectionRestored();
    }
}
