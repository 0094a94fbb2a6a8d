/*
 * A window for the silent update that binds its view model, hands it the window handle, and shuts
 * down the dispatcher when the window closes.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Welletec.Pilot.Installer.Dialogs
{
    public partial class SilentUpdateView : Window
    {
        public SilentUpdateView(SilentUpdateViewModel viewModel, Dispatcher dispatcher)
        {
            this.DataContext = viewModel;
            // EnsureHandle creates the Win32 handle before the window is shown, so dialogs can use
            // it as their owner straight away.
            viewModel.Hwnd = new WindowInteropHelper(this).EnsureHandle();

            InitializeComponent();

            // Closing the window ends the dispatcher loop.
            Closing += (d, e) =>
                       {
                           dispatcher.InvokeShutdown();
                       };
        }
    }
}
