/*
 * Code-behind for the options view; it has no logic of its own beyond loading the XAML-defined
 * content.
 */
using System.Windows.Controls;
using Welletec.Pilot.BimViewer.Controls.Tools;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView.Options
{
    /// <summary>
    /// Interaction logic for ViewerOptionsView.xaml
    /// </summary>
    public partial class ViewerOptionsView : UserControl
    {
        public ViewerOptionsView()
        {
            InitializeComponent();
        }
    }
}
