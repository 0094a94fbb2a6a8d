/*
 * Backs the licences page. It reads the licence blobs from the server and parses each one as XML
 * into LicenseDataEx. The result is exposed to the bound list and, through ILicenseInfo, to other
 * pages, with LicenseInfoChanged raised after every load. Install, delete and replace each go
 * through Run, which calls the server, turns any exception into an error dialog and always reloads
 * afterwards, so the list and the event follow every attempt.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.ServerSettings.License
{
    /// <summary>
    /// The server settings' page of the server's licences (LicenseListView): the licences the
    /// server holds; one installed from a file, the selected one deleted after the administrator
    /// agrees or replaced by a file. The server checks each licence it is given. The reservations
    /// page reads the licences from it.
    /// </summary>
    internal class LicenseListViewModel : PropertyChangedBase, ITitleProvider, ILicenseInfo
    {
        /// <summary>
        /// The open-file filter is made of description|pattern pairs; the .lic pair comes first.
        /// </summary>
        private const string LicenseFileFilter = "Licence files (*.lic)|*.lic|All files (*.*)|*.*";

        private readonly IServerAdministrator _serverAdministrator;
        private readonly IDialogService _dialogService;
        private readonly DelegateCommand _deleteLicenseCommand;
        private readonly DelegateCommand _replaceLicenseCommand;
        private LicenseDataEx _selectedLicense;

        public LicenseListViewModel(string title, IServerAdministrator serverAdministrator, IDialogService dialogService)
        {
            Title = title;
            _serverAdministrator = serverAdministrator;
            _dialogService = dialogService;
            InstallLicenseCommand = new DelegateCommand(InstallLicense) { Caption = "Install" };
            // Delete and replace are enabled only when a row is selected and that row has licence
            // data.
            _deleteLicenseCommand = new DelegateCommand(DeleteLicense, () => SelectedLicense?.LicenseData != null) { Caption = "Delete" };
            _replaceLicenseCommand = new DelegateCommand(ReplaceLicense, () => SelectedLicense?.LicenseData != null) { Caption = "Replace" };
            ToolbarItems = new ObservableCollection<object>
            {
                new ToolbarButtonItem("miCreate").WithCommand(InstallLicenseCommand).WithShowCaption(true),
                new ToolbarButtonItem("miDelete").WithCommand(_deleteLicenseCommand).WithShowCaption(true),
                new ToolbarButtonItem("miReplace").WithCommand(_replaceLicenseCommand).WithShowCaption(true)
            };
            LoadLicenses();
        }

        public string Title { get; }

        public ObservableCollection<LicenseDataEx> Licenses { get; } = new ObservableCollection<LicenseDataEx>();

        public LicenseDataEx SelectedLicense
        {
            get { return _selectedLicense; }
            set
            {
                _selectedLicense = value;
                NotifyOfPropertyChange(nameof(SelectedLicense));
                _deleteLicenseCommand.RaiseCanExecuteChanged();
                _replaceLicenseCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<object> ToolbarItems { get; }

        ObservableCollection<LicenseDataEx> ILicenseInfo.LicenseList => Licenses;

        public event EventHandler<LicenseEventArgs> LicenseInfoChanged;

        public ICommand InstallLicenseCommand { get; }

        public ICommand DeleteLicenseCommand => _deleteLicenseCommand;

        public ICommand ReplaceLicenseCommand => _replaceLicenseCommand;

        private void LoadLicenses()
        {
            Licenses.Clear();
            // A blob that fails to parse stops the loop: licences read before it stay listed, and
            // the error is shown.
            try
            {
                foreach (var data in _serverAdministrator.GetLicensesInformation())
                {
                    using (var stream = new MemoryStream(data))
                        Licenses.Add(LicenseDataEx.FromXml(stream));
                }
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
            // The event is raised even after an error, so listeners see the partial or empty list.
            LicenseInfoChanged?.Invoke(this, new LicenseEventArgs());
        }

        private void InstallLicense()
        {
            if (_dialogService.ShowOpenFileDialog(LicenseFileFilter, out var fileName) != true)
                return;
            // The file is read inside Run, so an unreadable file ends in the same error dialog as
            // a server failure, followed by a reload.
            Run(() =>
            {
                // The server answers a licence it refuses with the reason, an accepted one with
                // an empty text.
                var error = _serverAdministrator.UploadLicenseToServer(File.ReadAllBytes(fileName), Path.GetFileName(fileName));
                if (!string.IsNullOrEmpty(error))
                    _dialogService.ShowError(error);
            });
        }

        private void DeleteLicense()
        {
            // The licence is captured before the dialog, so the confirmation and the delete refer
            // to the same licence.
            var license = SelectedLicense.LicenseData;
            // The confirmation names the licence by file name, falling back to its id when the
            // name is null.
            if (_dialogService.AskDeleteConfirmation(license.FileName ?? license.Id.ToString()) != true)
                return;
            Run(() => _serverAdministrator.DeleteLicenseFromServer(license.Id));
        }

        private void ReplaceLicense()
        {
            var license = SelectedLicense.LicenseData;
            if (_dialogService.ShowOpenFileDialog(LicenseFileFilter, out var fileName) != true)
                return;
            // The replacement keeps the captured licence's id, so the server knows which licence
            // the new file replaces.
            Run(() => _serverAdministrator.ReplaceLicense(File.ReadAllBytes(fileName), Path.GetFileName(fileName), license.Id));
        }

        private void Run(Action change)
        {
            try
            {
                change();
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
            // The reload runs after both success and failure; a cancelled file dialog returns
            // before Run and reloads nothing.
            LoadLicenses();
        }
    }
}
