namespace Welletec.Pilot.Server.ServerNotifications
{
    /// <summary>
    /// The service that passes server-wide events, such as a removed database, on to the
    /// connected clients.
    /// </summary>
    public interface IServerNotificationsService
    {
    }
}
