/*
 * Code-behind for the update screen; ViewModel types the DataContext, and its getter yields null
 * when the DataContext holds anything else.
 */
using System.Windows.Controls;
using Welletec.Pilot.Installer.Dialogs.ViewModels;

namespace Welletec.Pilot.Installer.Dialogs.Views
{
    public partial class UpdateView : UserControl
    {
        public UpdateView()
        {
            InitializeComponent();
        }

        public UpdateViewModel ViewModel
        {
            get { return DataContext as UpdateViewModel; }
            set { DataContext = value; }
        }
    }
}
