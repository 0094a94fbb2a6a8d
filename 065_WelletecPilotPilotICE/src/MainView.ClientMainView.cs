using System.Windows;
using Welletec.Pilot.Client;
using Welletec.Pilot.VisualElements.Tools;
using Hardcodet.Wpf.TaskbarNotification;

namespace Welletec.Pilot.PilotICE
{
    /// <summary>
    /// The main window as ClientApp takes it (App.BuildMainView): the window itself and the tray
    /// icon's balloons; hiding and showing are MainView's own.
    /// </summary>
    public partial class MainView : IClientMainView
    {
        public Window Self
        {
            get { return this; }
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon icon)
        {
            Dispatcher.RunAsync(() => tiNotification.ShowBalloonTip(title, message, icon));
        }
    }
}
