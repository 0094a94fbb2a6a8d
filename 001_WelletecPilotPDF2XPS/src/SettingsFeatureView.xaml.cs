/*
 * Code-behind for the checkbox view that KeepPdfSettingsFeature builds; its constructor only loads
 * the XAML.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.PDF2XPS
{
    public partial class SettingsFeatureView
    {
        public SettingsFeatureView()
        {
            InitializeComponent();
        }
    }
}
