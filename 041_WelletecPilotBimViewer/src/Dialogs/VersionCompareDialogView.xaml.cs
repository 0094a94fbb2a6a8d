/*
 * Code-behind for the version comparison dialog view; its constructor only loads the layout
 * defined in XAML.
 */
using System.Windows;
using Welletec.Pilot.BimViewer.ViewModel;

namespace Welletec.Pilot.BimViewer.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для VersionCompareDialogView.xaml
    /// </summary>
    public partial class VersionCompareDialogView
    {
        public VersionCompareDialogView()
        {
            InitializeComponent();
        }
    }
}
