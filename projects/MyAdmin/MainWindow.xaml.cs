using System.Windows;

namespace Welletec.Pilot.MyAdmin
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows a view model with the template of that key (none: as text).
        /// </summary>
        public void ShowPage(object viewModel, string templateKey)
        {
            Page.ContentTemplate = templateKey == null ? null : (DataTemplate)Resources[templateKey];
            Page.Content = viewModel;
        }
    }
}
