using System;
using System.Windows;
using System.Windows.Interop;
using Welletec.AppPlugin;

namespace Welletec.Pilot.Converter
{
    /// <summary>
    /// The owner is the host's window, told by its handle.
    /// </summary>
    public class MainWindowOwnerService : IMainWindowOwnerService
    {
        private readonly IAppProvider _appProvider;

        public MainWindowOwnerService(IAppProvider appProvider)
        {
            _appProvider = appProvider;
        }

        public void SetOwner(Window window)
        {
            new WindowInteropHelper(window).Owner = new IntPtr(_appProvider.GetAppHandle());
        }
    }
}
