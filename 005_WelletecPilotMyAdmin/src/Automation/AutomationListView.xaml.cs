/*
 * Code-behind for a user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin.Automation
{
    public partial class AutomationListView : UserControl
    {
        public AutomationListView()
        {
            InitializeComponent();
        }
    }
}
