using System;
using System.Windows;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings
{
    /// <summary>
    /// The common settings window over CommonSettingsManagementViewModel; the view model stops
    /// listening to the repository when the window closes.
    /// </summary>
    public partial class CommonSettingsView : DialogWindow
    {
        public CommonSettingsView()
        {
            InitializeComponent();
            Closed += (s, e) => (DataContext as IDisposable)?.Dispose();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
