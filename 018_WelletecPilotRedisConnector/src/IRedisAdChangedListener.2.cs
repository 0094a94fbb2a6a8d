/*
 * Callback contract with a single parameterless OnChange signal.
 */
namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisAdChangedListener
    {
        void OnChange();
    }
}
