/*
 * Code-behind for the user state edit view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStates
{
    public partial class UserStateEditView : UserControl
    {
        public UserStateEditView()
        {
            InitializeComponent();
        }
    }
}
