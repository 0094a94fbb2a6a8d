/*
 * Code-behind for the tree shown on each export tab; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.View
{
    /// <summary>
    /// Логика взаимодействия для ConditionsTreeView.xaml
    /// </summary>
    public partial class ConditionsTreeView : UserControl
    {
        public ConditionsTreeView()
        {
            InitializeComponent();
        }
    }
}
