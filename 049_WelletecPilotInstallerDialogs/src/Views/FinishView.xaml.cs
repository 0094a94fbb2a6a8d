/*
 * Code-behind for the finish screen; ViewModel types the DataContext, and its getter yields null
 * when the DataContext holds anything else.
 */
using System.Windows.Controls;
using Welletec.Pilot.Installer.Dialogs.ViewModels;

namespace Welletec.Pilot.Installer.Dialogs.Views
{
    public partial class FinishView : UserControl
    {
        public FinishView()
        {
            InitializeComponent();
        }

        public FinishViewModel ViewModel
        {
            get { return DataContext as FinishViewModel; }
            set { DataContext = value; }
        }
    }
}
