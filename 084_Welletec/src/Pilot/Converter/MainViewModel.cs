using Welletec.AppPlugin;

namespace Welletec.Pilot.Converter
{
    /// <summary>
    /// The conversion window's model: the host it converts from, the window and the dialogs.
    /// </summary>
    class MainViewModel
    {
        private readonly IAppProvider _appProvider;
        private readonly MainWindow _mainWindow;
        private readonly DialogService _dialogService;

        public MainViewModel(IAppProvider appProvider, MainWindow mainWindow, DialogService dialogService)
        {
            _appProvider = appProvider;
            _mainWindow = mainWindow;
            _dialogService = dialogService;
        }

        public override string ToString()
        {
            return _appProvider.GetAppTitle();
        }
    }
}
