namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.ConnectionFolder
{
    /// <summary>
    /// The name this program connects to the document server under; it also appears in the
    /// connection state messages.
    /// </summary>
    public interface IServerName
    {
        string Name { get; }
    }
}
