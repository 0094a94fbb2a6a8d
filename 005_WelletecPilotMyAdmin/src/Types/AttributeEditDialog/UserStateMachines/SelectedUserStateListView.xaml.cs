/*
 * Code-behind for the selected-user-state list control; construction only loads its XAML-defined
 * layout.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    public partial class SelectedUserStateListView : UserControl
    {
        public SelectedUserStateListView()
        {
            InitializeComponent();
        }
    }
}
