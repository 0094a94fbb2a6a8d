/*
 * Binds the first-install screen to the shared Model: most properties read and write Model fields
 * directly, and Browse changes the folder through a dialog. Install checks the server password
 * before handing off to StartAction, which plans and applies the install. The password comes from
 * the view through IPasswordHolder, not from a binding.
 */
using System.Net;
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Welletec.Pilot.Installer.Dialogs.Enums;
using Welletec.Pilot.Installer.Dialogs.Views;

namespace Welletec.Pilot.Installer.Dialogs.ViewModels
{
    /// <summary>
    /// The first screen of a new installation: the folder, and for the server its administrator
    /// and ports, for the client its PDF options. The server's administrator password must be
    /// given twice alike.
    /// </summary>
    public class InstallViewModel : PropertyChangedBase
    {
        private readonly MainWindowViewModel _mainViewModel;
        /// <summary>
        /// Supplies the two password entries as SecureStrings; read only when Install runs for a
        /// server.
        /// </summary>
        private readonly IPasswordHolder _passwordHolder;
        private readonly IDialogService _dialogService;
        private readonly IDomainService _domainService;

        public InstallViewModel(MainWindowViewModel mainViewModel, Dispatcher dispatcher, IPasswordHolder passwordHolder, IDialogService dialogService, IDomainService domainService, bool isServer)
        {
            _mainViewModel = mainViewModel;
            _passwordHolder = passwordHolder;
            _dialogService = dialogService;
            _domainService = domainService;
            IsServer = isServer;
            InstallCommand = new DelegateCommand(Install);
            BrowseCommand = new DelegateCommand(Browse);
            CancelCommand = new DelegateCommand(mainViewModel.Close);
        }

        private Model Model
        {
            get { return _mainViewModel.Model; }
        }

        public bool IsServer { get; private set; }

        public bool IsClient
        {
            get { return !IsServer; }
        }

        public bool IsInDomain
        {
            get { return _domainService.IsInDomain; }
        }

        /// <summary>
        /// Raises a change notification because Browse sets it from code; the other pass-through
        /// properties are written only by the view and raise none.
        /// </summary>
        public string InstallDir
        {
            get { return Model.InstallDir; }
            set
            {
                Model.InstallDir = value;
                NotifyOfPropertyChange(nameof(InstallDir));
            }
        }

        public string Login
        {
            get { return Model.Login; }
            set { Model.Login = value; }
        }

        public int HttpPort
        {
            get { return Model.HttpPort; }
            set { Model.HttpPort = value; }
        }

        public int HttpsPort
        {
            get { return Model.HttpsPort; }
            set { Model.HttpsPort = value; }
        }

        /// <summary>
        /// Always false for a server, whatever the model holds.
        /// </summary>
        public bool HasPdfIntegrationOptions
        {
            get { return IsClient && Model.HasPdfIntegrationOptions; }
        }

        public bool AssociatePdf
        {
            get { return Model.AssociatePdf; }
            set { Model.AssociatePdf = value; }
        }

        public bool AddShellCommands
        {
            get { return Model.AddShellCommands; }
            set { Model.AddShellCommands = value; }
        }

        public ICommand InstallCommand { get; private set; }

        public ICommand BrowseCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        private void Browse()
        {
            string directory;
            // The chosen folder replaces InstallDir only when the dialog reports success; on
            // cancel, InstallDir stays unchanged.
            if (_dialogService.ShowOpenDirectoryDialog(string.Format(LocalizationResources.InstallDirDialogDescriptionFormat, _mainViewModel.ProductName), InstallDir, out directory))
                InstallDir = directory;
        }

        private void Install()
        {
            if (IsServer)
            {
                // NetworkCredential turns each SecureString into a plain string for the
                // comparison; the user name is unused.
                var password = new NetworkCredential(string.Empty, _passwordHolder.Password).Password;
                var repeatPassword = new NetworkCredential(string.Empty, _passwordHolder.RepeatPassword).Password;
                // Emptiness is checked before equality, so two empty boxes give the enter-password
                // error, not the mismatch error.
                if (string.IsNullOrEmpty(password))
                {
                    _dialogService.ShowErrorDialog(LocalizationResources.strEnterPassword);
                    return;
                }

                // An ordinal, case-sensitive comparison; any difference stops the install with an
                // error and leaves the screen open.
                if (password != repeatPassword)
                {
                    _dialogService.ShowErrorDialog(LocalizationResources.strPasswordsNotEqual);
                    return;
                }

                // Stored only after both checks pass; a client install never sets it.
                Model.Password = password;
            }

            // Both roles start the same install action; the mode picks the titles and the finish
            // message.
            _mainViewModel.StartAction(LaunchAction.Install, InstallationMode.Install);
        }
    }
}
