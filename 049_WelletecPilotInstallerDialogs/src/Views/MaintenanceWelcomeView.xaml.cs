/*
 * Code-behind for the maintenance screen; ViewModel types the DataContext, and its getter yields
 * null when the DataContext holds anything else.
 */
using System.Windows.Controls;
using Welletec.Pilot.Installer.Dialogs.ViewModels;

namespace Welletec.Pilot.Installer.Dialogs.Views
{
    public partial class MaintenanceWelcomeView : UserControl
    {
        public MaintenanceWelcomeView()
        {
            InitializeComponent();
        }

        public MaintenanceWelcomeViewModel ViewModel
        {
            get { return DataContext as MaintenanceWelcomeViewModel; }
            set { DataContext = value; }
        }
    }
}
