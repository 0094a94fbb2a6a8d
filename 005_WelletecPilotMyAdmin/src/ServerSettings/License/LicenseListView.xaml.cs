/*
 * Code-behind that loads the license list XAML and handles mouse-wheel scrolling itself.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.MyAdmin.ServerSettings.License
{
    /// <summary>
    /// Логика взаимодействия для LicenseListView.xaml
    /// </summary>
    public partial class LicenseListView : UserControl
    {
        public LicenseListView()
        {
            InitializeComponent();
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scv = (ScrollViewer)sender;
            // Subtracting Delta scrolls up on a forward wheel turn: with offset 300 and Delta 120,
            // the new offset is 180.
            scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            // Marking the event handled stops the ScrollViewer from applying its own scroll as
            // well.
            e.Handled = true;
        }
    }
}
