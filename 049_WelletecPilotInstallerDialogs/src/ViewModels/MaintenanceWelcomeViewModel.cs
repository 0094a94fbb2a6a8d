/*
 * Three commands on the maintenance screen: repair and uninstall each hand their action and mode
 * to StartAction, which plans, shows progress and applies, and cancel closes the run.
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
    /// Offered when this bundle is installed: repair it, remove it, or leave.
    /// </summary>
    public class MaintenanceWelcomeViewModel : PropertyChangedBase
    {
        public MaintenanceWelcomeViewModel(MainWindowViewModel mainViewModel, Dispatcher dispatcher, IDialogService dialogService)
        {
            // The two actions differ only in the engine action and the mode, which picks the
            // title, progress text and finish message.
            RepairCommand = new DelegateCommand(() => mainViewModel.StartAction(LaunchAction.Repair, InstallationMode.Repair));
            UninstallCommand = new DelegateCommand(() => mainViewModel.StartAction(LaunchAction.Uninstall, InstallationMode.Uninstall));
            CancelCommand = new DelegateCommand(mainViewModel.Close);
        }

        public ICommand RepairCommand { get; private set; }

        public ICommand UninstallCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }
    }
}
