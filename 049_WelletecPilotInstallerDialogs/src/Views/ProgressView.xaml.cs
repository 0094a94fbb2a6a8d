/*
 * Code-behind for the progress screen; ViewModel types the DataContext, and its getter yields null
 * when the DataContext holds anything else.
 */
using System.Windows.Controls;
using Welletec.Pilot.Installer.Dialogs.ViewModels;

namespace Welletec.Pilot.Installer.Dialogs.Views
{
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
        }

        public ProgressViewModel ViewModel
        {
            get { return DataContext as ProgressViewModel; }
            set { DataContext = value; }
        }
    }
}
