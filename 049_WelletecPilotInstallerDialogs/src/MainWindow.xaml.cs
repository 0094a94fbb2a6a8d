using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Welletec.Pilot.Installer.Dialogs
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The view model gets the window's handle before the window shows, for its dialogs and the
        /// engine's apply; closing the window ends the dispatcher loop and so the run.
        /// </summary>
        public MainWindow(MainWindowViewModel viewModel, Dispatcher dispatcher)
        {
            DataContext = viewModel;
            viewModel.Hwnd = new WindowInteropHelper(this).EnsureHandle();

            InitializeComponent();

            Closing += (d, e) => dispatcher.InvokeShutdown();
        }
    }
}
