using System.Windows;

namespace Welletec.Pilot.VisualElements.Dialogs
{
    /// <summary>
    /// The error and exception dialog; its DataContext is an ExceptionDialogViewModel.
    /// </summary>
    public partial class ExceptionDialog : Window
    {
        public ExceptionDialog()
        {
            InitializeComponent();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
