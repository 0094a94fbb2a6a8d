/*
 * Code-behind for a settings dialog window that only loads its markup. Its content and behaviour
 * come from the XAML and the DialogWindow base.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Welletec.Pilot.MyAdmin;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Interaction logic for SettingsDialogView.xaml
    /// </summary>
    public partial class SettingsDialogView : DialogWindow
    {
        public SettingsDialogView()
        {
            InitializeComponent();
        }

        
    }
}
