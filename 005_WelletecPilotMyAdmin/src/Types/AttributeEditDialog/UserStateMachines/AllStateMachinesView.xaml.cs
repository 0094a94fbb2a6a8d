using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    /// <summary>
    /// The state groups dialog: the machines of the database and the states of the selected one;
    /// OK applies the choice (AllStatesMachinesViewModel's ApplyCommand) and closes the dialog.
    /// </summary>
    public partial class AllStateMachinesView : UserControl
    {
        public AllStateMachinesView()
        {
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).DialogResult = true;
        }
    }
}
