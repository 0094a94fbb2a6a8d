/*
 * Code-behind for a WPF user control; its only work is loading the layout declared in its markup.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    /// <summary>
    /// Логика взаимодействия для StateMachineListView.xaml
    /// </summary>
    public partial class StateMachineListView : UserControl
    {
        public StateMachineListView()
        {
            InitializeComponent();
        }
    }
}
