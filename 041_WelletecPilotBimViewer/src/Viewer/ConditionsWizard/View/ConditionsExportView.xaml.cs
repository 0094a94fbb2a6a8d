/*
 * Code-behind for the export wizard's view; the constructor only loads the layout declared in the
 * matching XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.View
{
    public partial class ConditionsExportView : UserControl
    {
        public ConditionsExportView()
        {
            InitializeComponent();
        }
    }
}
