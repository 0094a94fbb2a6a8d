/*
 * Main window of the 3D-Storage client, serving as its IClientMainView. On load it bolds the tray
 * menu's open-storage entry, and when the dispatcher begins shutting down it disposes the tray
 * icon.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client;
using Welletec.Pilot.Theme.Tools;
using Hardcodet.Wpf.TaskbarNotification;

namespace Welletec.Pilot.ThreeDStorage
{
    public partial class MainView : IClientMainView
    {
        public MainView()
        {
            InitializeComponent();
            // Runs OnShutdownStarted once the dispatcher starts shutting down.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.OnShutdownStarted());
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only a menu item named exactly mniOpenStorage is bolded; if none exists, nothing
            // changes.
            foreach (var mi in tiNotification.ContextMenu.Items.OfType<MenuItem>())
            {
                if (mi.Name == "mniOpenStorage")
                {
                    mi.FontWeight = FontWeights.Bold;
                }
            }
        }

        private void OnShutdownStarted()
        {
            // The IsDisposed check keeps the tray icon from being disposed a second time.
            if (!tiNotification.IsDisposed)
                tiNotification.Dispose();
        }

        #region Implementation of IClientMainView

        public Window Self
        {
            get { return this; }
        }

        public void HideWindow()
        {
            // Sets Visibility to Hidden and then also calls Hide.
            Visibility = Visibility.Hidden;
            Hide();
        }

        /// <summary>
        /// ShowWindow and ShowBalloonTip are empty, so calls through the interface have no effect
        /// here.
        /// </summary>
        public void ShowWindow()
        {
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon icon)
        {
        }

        #endregion
    }
}
