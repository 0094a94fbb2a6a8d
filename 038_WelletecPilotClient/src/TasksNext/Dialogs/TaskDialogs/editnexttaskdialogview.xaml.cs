/*
 * Code-behind for a WPF UserControl; its constructor only loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.TaskDialogs
{
    /// <summary>
    /// Interaction logic for EditNextTaskDialogView.xaml
    /// </summary>
    public partial class EditNextTaskDialogView : UserControl
    {
        public EditNextTaskDialogView()
        {
            InitializeComponent();
        }
    }
}
