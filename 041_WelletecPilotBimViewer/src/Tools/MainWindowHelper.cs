/*
 * Brings the application's main window, if there is one, to the front and gives it focus, then
 * restores it from minimized on a later dispatcher pass.
 */
using System.Windows;

namespace Welletec.Pilot.BimViewer.Tools
{
    public class MainWindowHelper
    {
        public static void ActivateMainWindow()
        {
            var window = Application.Current?.MainWindow;
            if (window == null)
                return;

            window.Show();
            window.Activate();
            window.Focus();
            // The restore is queued instead of done inline, so it runs after this method has
            // returned.
            window.Dispatcher?.BeginInvoke(new System.Action(() =>
            {
                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;
            }));
        }
    }
}
