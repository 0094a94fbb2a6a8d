/*
 * Code-behind for the filter configuration user control; it only loads the XAML-defined content.
 */
using Welletec.Pilot.Theme.Controls;
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters.FilterSettings
{
    public partial class FilterConfigurationView : UserControl
    {
        public FilterConfigurationView()
        {
            InitializeComponent();
        }
    }
}
