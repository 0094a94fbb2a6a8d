/*
 * Code-behind for the update panel control; it only loads the layout defined in the matching XAML
 * file.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.UpdateManager
{
    /// <summary>
    /// Interaction logic for ClientUpdatePanelView.xaml
    /// </summary>
    public partial class ClientUpdatePanelView : UserControl
    {
        public ClientUpdatePanelView()
        {
            InitializeComponent();
        }
    }
}
