using System.Windows.Controls;
using Welletec.Pilot.BimViewer.Viewer.MainView;

namespace Welletec.Pilot.BimViewer.Controls.Views
{
    /// <summary>
    /// A viewer tab's page: the render view of its view model.
    /// </summary>
    public partial class MainTabView : UserControl
    {
        public MainTabView()
        {
            InitializeComponent();
        }

        public MainTabViewModel MainTabViewModel
        {
            get => DataContext as MainTabViewModel;
            set => DataContext = value;
        }
    }
}
