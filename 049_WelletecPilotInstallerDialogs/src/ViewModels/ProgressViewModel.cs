/*
 * Shows the running action's text, chosen from InstallationMode when the view model is built, and
 * turns a confirmed cancel into a flag on the main view model. The screen stays until
 * OnApplyComplete replaces it with the finish view.
 */
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Installer.Dialogs.Enums;

namespace Welletec.Pilot.Installer.Dialogs.ViewModels
{
    /// <summary>
    /// The running action and its progress (the main view model's); a silent run offers no
    /// cancel.
    /// </summary>
    public class ProgressViewModel : PropertyChangedBase
    {
        private readonly MainWindowViewModel _mainViewModel;
        private readonly IDialogService _dialogService;
        private string _message;

        public ProgressViewModel(MainWindowViewModel mainViewModel, Dispatcher dispatcher, IDialogService dialogService, bool silent)
        {
            _mainViewModel = mainViewModel;
            _dialogService = dialogService;
            IsCancelVisible = !silent;
            // Fixed at construction, so the mode must be set before this view model is created, as
            // StartAction does.
            Message = string.Format(GetMessageFormat(mainViewModel.InstallationMode), mainViewModel.ProductName);
            CancelCommand = new DelegateCommand(Cancel);
        }

        public MainWindowViewModel Main
        {
            get { return _mainViewModel; }
        }

        public bool IsCancelVisible { get; private set; }

        public string Message
        {
            get { return _message; }
            private set
            {
                _message = value;
                NotifyOfPropertyChange(nameof(Message));
            }
        }

        public ICommand CancelCommand { get; private set; }

        private void Cancel()
        {
            // Declining the question leaves the action running untouched.
            if (!_dialogService.ShowQuestionDialog(LocalizationResources.CancelInstallation))
                return;
            // Only requests the cancel; the engine stops at its next progress report, and the
            // message below shows in the meantime.
            _mainViewModel.Cancel();
            Message = LocalizationResources.strPleaseWaitWhileCanceling;
        }

        /// <summary>
        /// Install, and any mode without its own case, gets the installing text.
        /// </summary>
        private static string GetMessageFormat(InstallationMode mode)
        {
            switch (mode)
            {
                case InstallationMode.Repair:
                    return LocalizationResources.strPleaseWaitWhileRepairing;
                case InstallationMode.Uninstall:
                    return LocalizationResources.strPleaseWaitWhileUninstalling;
                case InstallationMode.Update:
                    return LocalizationResources.strPleaseWaitWhileUpdating;
                default:
                    return LocalizationResources.strPleaseWaitWhileInstalling;
            }
        }
    }
}
