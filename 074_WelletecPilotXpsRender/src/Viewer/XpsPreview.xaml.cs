using System.Windows.Controls;

namespace Welletec.Pilot.XpsRender.Viewer
{
    /// <summary>
    /// The document preview of the stand-alone viewer's windows: the document viewer and the tab
    /// control beside it, in the RootView grid whose column widths the main window keeps.
    /// </summary>
    public partial class XpsPreview : UserControl
    {
        public XpsPreview()
        {
            InitializeComponent();
        }
    }
}
