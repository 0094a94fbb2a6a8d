using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The main window of a client program as ClientApp drives it: shown at start (or hidden to
    /// the tray), shown and hidden again by the full-screen view, and asked for tray balloons.
    /// </summary>
    public interface IClientMainView
    {
        Window Self { get; }
        void HideWindow();
        void ShowWindow();
        void ShowBalloonTip(string title, string message, BalloonIcon icon);
    }
}
