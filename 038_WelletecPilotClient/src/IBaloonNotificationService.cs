/*
 * Declares a service that shows a taskbar balloon with a title, message and icon.
 */
namespace Welletec.Pilot.Client
{
    using Hardcodet.Wpf.TaskbarNotification;

    public interface IBalloonNotificationService
    {
        void ShowBaloon(string title, string message, BalloonIcon icon);
    }
}
