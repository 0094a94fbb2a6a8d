/*
 * Code-behind for a user control that only loads its XAML markup.
 */
using System.Windows.Controls;
using Welletec.Pilot.Client.DocumentPreview;

namespace Welletec.Pilot.Client.TabDocumentPreview
{
    public partial class TabDocumentPreview : UserControl
    {
        public TabDocumentPreview()
        {
            InitializeComponent();
        }
    }
}
