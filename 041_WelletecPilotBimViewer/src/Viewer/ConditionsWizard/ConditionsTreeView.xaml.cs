/*
 * WPF user control whose constructor only loads the layout declared in its paired XAML.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard
{
    public partial class ConditionsTreeView : UserControl
    {
        public ConditionsTreeView()
        {
            InitializeComponent();
        }
    }
}
