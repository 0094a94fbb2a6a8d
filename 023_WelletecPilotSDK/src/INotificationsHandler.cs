/*
 * Handles one INotification and reports the outcome as a bool.
 */
namespace Welletec.Pilot.SDK
{
    public interface INotificationsHandler
    {
        bool Handle(INotification notification);
    }
}
