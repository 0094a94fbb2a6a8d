namespace Welletec.Pilot.Client.Tools
{
    using System.Windows;
    using System.Windows.Threading;

    using Welletec.Pilot.Common;
    using Welletec.Pilot.VisualElements.Tools;

    public class MainWindowHelper
    {
        /// <summary>
        /// Shows, activates and focuses the main window, then restores it if minimized.
        /// </summary>
        public static void ActivateMainWindow()
        {
            var mainWindow = Application.Current.MainWindow;
            mainWindow.Show();
            mainWindow.Activate();
            mainWindow.Focus();

            // The restore is queued at Normal priority so it runs after pending layout; setting it
            // immediately can leave the window minimized.
            mainWindow.Dispatcher.RunAsync(() =>
            {
                if (mainWindow.WindowState == WindowState.Minimized)
                {
                    mainWindow.WindowState = WindowState.Normal;
                }
            }, DispatcherPriority.Normal); // нужен нормал, чтобы после того как все окна построиться была либо смена размера, либо переключение приложения, иначе окно остается все еще минимизированным, но почему хз
        }
    }
}
