/*
 * Backs the server administrators page. It loads the server's administrators, sorted by login,
 * into a bound collection. Toolbar commands delete the selected administrator, import
 * administrators from LDAP or Active Directory, and edit the directory attribute mapping. Each
 * command shows a dialog through the dialog service, calls the server administrator and shows any
 * error message instead of throwing. Delete and import then reload the list from the server. The
 * delete command's availability follows SelectedAdministrator through the RaiseCanExecuteChanged
 * call in its setter.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.ServerSettings.GeneralServerSettings
{
    /// <summary>
    /// The server settings' page of the server administrators (GeneralServerSettingsView): the
    /// administrators the server has, the one selected deleted after the administrator agrees.
    /// </summary>
    internal class GeneralServerSettingsViewModel : PropertyChangedBase, ITitleProvider
    {
        private readonly IServerAdministrator _serverAdministrator;
        private readonly IDialogService _dialogService;
        private readonly DelegateCommand _deleteAdministratorCommand;
        private Administrator _selectedAdministrator;
        private bool _isSyncSuccessfullyCompleted;

        public GeneralServerSettingsViewModel(string title, IServerAdministrator serverAdministrator, IDialogService dialogService)
        {
            Title = title;
            _serverAdministrator = serverAdministrator;
            _dialogService = dialogService;
            // The predicate is re-evaluated only when RaiseCanExecuteChanged is called, which the
            // SelectedAdministrator setter does.
            _deleteAdministratorCommand = new DelegateCommand(DeleteAdministrator, () => SelectedAdministrator != null)
            {
                Caption = Welletec.Pilot.VisualElements.Properties.Resources.DeleteString,
                Hint = Welletec.Pilot.VisualElements.Properties.Resources.DeleteString,
                Icon = Theme.Icons.Instance.DeleteIcon
            };
            ImportFromLdapCommand = new DelegateCommand(ImportFromLdap)
            {
                Caption = Properties.Resources.ImportFromLdapTitle,
                Hint = Properties.Resources.ImportFromLdapTitle
            };
            ImportFromAdCommand = new DelegateCommand(ImportFromAd)
            {
                Caption = Properties.Resources.ImportFromAdTitle,
                Hint = Properties.Resources.ImportFromAdTitle
            };
            AdAttributesCommand = new DelegateCommand(EditAdAttributes)
            {
                Caption = "AD attributes",
                Hint = "AD attributes"
            };
            // The toolbar items wrap the same command objects, so each button's enabled state
            // follows its command.
            ToolbarItems = new ObservableCollection<object>
            {
                new ToolbarButtonItem("miDeleteAdministrator").WithCommand(_deleteAdministratorCommand),
                new ToolbarButtonItem("miImportFromLdap").WithCommand(ImportFromLdapCommand).WithShowCaption(true),
                new ToolbarButtonItem("miImportFromAd").WithCommand(ImportFromAdCommand).WithShowCaption(true),
                new ToolbarButtonItem("miAdAttributes").WithCommand(AdAttributesCommand).WithShowCaption(true)
            };
            // The list is read once at construction through a blocking server call. Exceptions
            // from this first load are not caught here.
            LoadAdministrators();
        }

        public string Title { get; }

        public ObservableCollection<Administrator> Administrators { get; } = new ObservableCollection<Administrator>();

        public Administrator SelectedAdministrator
        {
            get { return _selectedAdministrator; }
            set
            {
                _selectedAdministrator = value;
                NotifyOfPropertyChange(nameof(SelectedAdministrator));
                // Without this call, the delete button would keep the enabled state computed for
                // the previous selection.
                _deleteAdministratorCommand.RaiseCanExecuteChanged();
            }
        }

        public ICommand DeleteAdministratorCommand => _deleteAdministratorCommand;

        /// <summary>
        /// Makes server administrators of LDAP users (ImportLdapUserView over
        /// ImportLdapUserAsAdministratorViewModel): those selected when the dialog is accepted.
        /// </summary>
        public DelegateCommand ImportFromLdapCommand { get; }

        /// <summary>
        /// Makes server administrators of Active Directory users (ImportAdUserView over
        /// ImportAdUserAsAdministratorViewModel): those selected when the dialog is accepted.
        /// </summary>
        public DelegateCommand ImportFromAdCommand { get; }

        /// <summary>
        /// Edits the directory attributes that feed each person field (AdAttributeSettingsView
        /// over AdAttributeSettingsViewModel), written to the server when the dialog is accepted.
        /// </summary>
        public DelegateCommand AdAttributesCommand { get; }

        public ObservableCollection<object> ToolbarItems { get; }

        /// <summary>
        /// Whether the last sync of the administrators with the directory went through.
        /// </summary>
        public bool IsSyncSuccessfullyCompleted
        {
            get { return _isSyncSuccessfullyCompleted; }
            set
            {
                _isSyncSuccessfullyCompleted = value;
                NotifyOfPropertyChange(nameof(IsSyncSuccessfullyCompleted));
            }
        }

        private void LoadAdministrators()
        {
            // The list is rebuilt from scratch, so the Administrator wrappers are new objects
            // after each reload. They are ordered by Login with the default string comparison.
            Administrators.Clear();
            foreach (var administrator in _serverAdministrator.GetServerAdministrators().OrderBy(x => x.Login))
                Administrators.Add(new Administrator(administrator));
        }

        private void ImportFromLdap()
        {
            var viewModel = new ImportLdapUserAsAdministratorViewModel(_serverAdministrator);
            // The import is passed as a delegate so it runs only after the dialog is accepted.
            ImportAdministrators(Properties.Resources.ImportFromLdapTitle, new ImportLdapUserView { DataContext = viewModel }, viewModel.ImportSelectedAsync);
        }

        /// <summary>
        /// Shows the import dialog; when it is accepted, imports the users selected in it (an error
        /// is shown) and reads the administrators again.
        /// </summary>
        private async void ImportAdministrators(string title, object view, System.Func<System.Threading.Tasks.Task> importSelected)
        {
            // ShowDialog returns bool?, and only true counts; a cancelled or closed dialog (false
            // or null) leaves without importing or reloading.
            if (_dialogService.ShowDialog(title, view, true, true) != true)
                return;
            try
            {
                // The import is awaited so the reload below happens only after it has finished or
                // failed.
                await importSelected();
            }
            catch (System.Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
            // The reload runs whether or not the import threw, so the page shows what the server
            // holds afterwards.
            LoadAdministrators();
        }

        private void ImportFromAd()
        {
            var viewModel = new ImportAdUserAsAdministratorViewModel(_serverAdministrator);
            ImportAdministrators(Properties.Resources.ImportFromAdTitle, new ImportAdUserView { DataContext = viewModel }, viewModel.ImportSelectedAsync);
        }

        private void EditAdAttributes()
        {
            try
            {
                var viewModel = new AdAttributeSettingsViewModel(_serverAdministrator);
                // Nothing is written unless the dialog is accepted and SubmitCommand can execute;
                // otherwise the edits are dropped without a message.
                if (_dialogService.ShowDialog(AdAttributesCommand.Caption, new AdAttributeSettingsView { DataContext = viewModel }, false, true) != true)
                    return;
                if (viewModel.SubmitCommand.CanExecute())
                    viewModel.SubmitCommand.Execute();
            }
            catch (System.Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
        }

        private void DeleteAdministrator()
        {
            var administrator = SelectedAdministrator;
            // The confirmation names the administrator by display name, falling back to Name when
            // it is null.
            if (_dialogService.AskDeleteConfirmation(administrator.DisplayName ?? administrator.Name) != true)
                return;
            try
            {
                // Source is the server record the row was built from, and it is what the server
                // deletes.
                _serverAdministrator.DeleteServerAdministrator(administrator.Source);
            }
            catch (System.Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
            // The list is reloaded after a failed delete as well, but not after the confirmation
            // is declined.
            LoadAdministrators();
        }
    }
}
