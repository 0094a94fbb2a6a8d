/*
 * Parameterless callback that signals a URL handler configuration change, without details.
 */
namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisUrlHandlerConfigurationChangedListener
    {
        void OnChange();
    }
}
