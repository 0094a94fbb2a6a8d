/*
 * Code-behind for a WPF window that only loads its XAML-defined content.
 */
using System.Windows;

namespace Welletec.Pilot.XpsViewer
{
    public partial class FullscreenMainView : Window
    {
        public FullscreenMainView()
        {
            InitializeComponent();
        }
    }
}
