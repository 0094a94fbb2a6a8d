/*
 * Builds the finish screen's text and run-check from the main view model's InstallationMode and
 * ErrorMessage at construction. On close it may start the launch target before ending the run
 * through MainWindowViewModel.Close.
 */
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Installer.Dialogs.Enums;

namespace Welletec.Pilot.Installer.Dialogs.ViewModels
{
    /// <summary>
    /// How the run ended. After a client's installation or update it can start the program
    /// (the bundle's LaunchTarget variable) on close, when the bundle asks for that choice.
    /// </summary>
    public class FinishViewModel : PropertyChangedBase
    {
        private const string LaunchTargetVariable = "LaunchTarget";

        private readonly MainWindowViewModel _mainViewModel;

        public FinishViewModel(MainWindowViewModel mainViewModel, Dispatcher dispatcher, bool isServer, bool showRunCheck)
        {
            _mainViewModel = mainViewModel;
            var mode = mainViewModel.InstallationMode;
            // Example: a client install with showRunCheck true shows the box; a repair, any server
            // run, or a false showRunCheck hides it.
            IsRunCheckVisible = showRunCheck && !isServer && (mode == InstallationMode.Install || mode == InstallationMode.Update);
            // The box starts checked whenever it is shown.
            RunApplication = IsRunCheckVisible;
            // Computed once, so the mode and the error must be final before this view model is
            // built.
            Message = GetMessage(mode, mainViewModel);
            CloseCommand = new DelegateCommand(Close);
        }

        public string Message { get; private set; }

        public bool IsRunCheckVisible { get; private set; }

        public bool RunApplication { get; set; }

        public ICommand CloseCommand { get; private set; }

        private void Close()
        {
            var engine = _mainViewModel.Bootstrapper.Engine;
            // All three conditions must hold. FormatString expands variable references in the
            // target before the process starts, and shell execution lets the target be any file
            // the shell can open.
            if (IsRunCheckVisible && RunApplication && engine.StringVariables.Contains(LaunchTargetVariable))
                Process.Start(new ProcessStartInfo(engine.FormatString(engine.StringVariables[LaunchTargetVariable])) { UseShellExecute = true });
            // Runs after any launch, so the program starts before the installer shuts down.
            _mainViewModel.Close();
        }

        private static string GetMessage(InstallationMode mode, MainWindowViewModel mainViewModel)
        {
            var productName = mainViewModel.ProductName;
            switch (mode)
            {
                case InstallationMode.Install:
                    return string.Format(LocalizationResources.strInstallThankyou, productName);
                case InstallationMode.Repair:
                    return string.Format(LocalizationResources.strRepairThankyou, productName);
                case InstallationMode.Uninstall:
                    return string.Format(LocalizationResources.strUninstallThankyou, productName);
                case InstallationMode.Update:
                    // The update text takes no product name.
                    return LocalizationResources.strUpdateComplete;
                case InstallationMode.Downgrade:
                    return string.Format(LocalizationResources.strDowngrade, productName);
                case InstallationMode.Cancel:
                    return LocalizationResources.strActionCanceled;
                case InstallationMode.RestartRequired:
                    return LocalizationResources.strRestarRequired;
                case InstallationMode.Failure:
                    // The last engine error is appended after a space; with no error recorded, the
                    // message ends in that space.
                    return LocalizationResources.strFailed + " " + mainViewModel.ErrorMessage;
                default:
                    // Any mode without a case here gets the unknown-state text.
                    return LocalizationResources.strInstallationStateUnknown;
            }
        }
    }
}
