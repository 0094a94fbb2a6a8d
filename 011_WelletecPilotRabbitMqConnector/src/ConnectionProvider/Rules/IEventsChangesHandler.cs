namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.Rules
{
    public interface IEventsChangesHandler
    {
        /// <summary>
        /// Subscribes with the current rules and handles the changes missed since the last run.
        /// </summary>
        void StartListen();
    }
}
