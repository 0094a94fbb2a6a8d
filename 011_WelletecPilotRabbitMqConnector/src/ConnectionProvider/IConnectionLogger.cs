/*
 * Takes informational log messages as plain strings, one per call.
 */
namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider
{
    public interface IConnectionLogger
    {
        void Info(string message);
    }
}
