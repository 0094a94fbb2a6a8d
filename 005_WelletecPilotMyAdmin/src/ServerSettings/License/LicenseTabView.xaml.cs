using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin.ServerSettings.License
{
    /// <summary>
    /// Interaction logic for LicenseTabView.xaml
    /// </summary>
    public partial class LicenseTabView : UserControl
    {
        /// <summary>
        /// Only loads the empty XAML, so the tab shows no content of its own.
        /// </summary>
        public LicenseTabView()
        {
            InitializeComponent();
        }
    }
}
