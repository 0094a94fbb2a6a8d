/*
 * Code-behind for the smart-folder card; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Search
{
    public partial class SmartFolderCard : UserControl
    {
        public SmartFolderCard()
        {
            InitializeComponent();
        }
    }
}
