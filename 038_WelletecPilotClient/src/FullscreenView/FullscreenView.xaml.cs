/*
 * Code-behind for the fullscreen window: the constructor only loads the XAML, and the context
 * store drives the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.FullscreenView
{
    /// <summary>
    /// Interaction logic for FullscreenView.xaml
    /// </summary>
    public partial class FullscreenView : System.Windows.Window
    {
        public FullscreenView()
        {
            InitializeComponent();
        }
    }
}
