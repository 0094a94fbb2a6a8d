/*
 * Four choices for when to show balloon notifications about the connection.
 */
namespace Welletec.Pilot.Client
{
    public enum ShowBalloonNotification
    {
        Never,
        OnFirstConnection,
        OnConnectionEstablished,
        OnConnectionLost
    }
}
