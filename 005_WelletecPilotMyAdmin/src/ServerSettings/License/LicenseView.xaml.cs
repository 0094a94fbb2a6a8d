/*
 * Code-behind for the license view; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin.ServerSettings.License
{
    public partial class LicenseView : UserControl
    {
        public LicenseView()
        {
            InitializeComponent();
        }
    }
}
