/*
 * Offers the update through two commands: update starts an install with the Update mode, and
 * cancel closes the run.
 */
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Welletec.Pilot.Installer.Dialogs.Enums;

namespace Welletec.Pilot.Installer.Dialogs.ViewModels
{
    /// <summary>
    /// Offered when an older version of the bundle is installed: update it, or leave.
    /// </summary>
    public class UpdateViewModel : PropertyChangedBase
    {
        private readonly MainWindowViewModel _mainViewModel;

        public UpdateViewModel(MainWindowViewModel mainViewModel, Dispatcher dispatcher, IDialogService dialogService)
        {
            _mainViewModel = mainViewModel;
            // Planned as an install; only the mode differs, and it selects the update title,
            // progress text and finish message.
            UpdateCommand = new DelegateCommand(() => mainViewModel.StartAction(LaunchAction.Install, InstallationMode.Update));
            CancelCommand = new DelegateCommand(mainViewModel.Close);
        }

        /// <summary>
        /// Recomputed on every read from the update title format.
        /// </summary>
        public string Message
        {
            get { return string.Format(LocalizationResources.strTitleUpdateFormat, _mainViewModel.ProductName); }
        }

        public ICommand UpdateCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }
    }
}
