/*
 * WPF user control whose constructor loads the settings layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            // Builds the XAML-declared elements; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
