/*
 * Each of the three text properties re-evaluates SubmitCommand when it is set, so the submit
 * button follows CanSubmit as the user types. Browsing writes the picked folder through the same
 * DatabaseLocation setter. The subclass supplies the title, the location header, the picker and
 * the submit work, and it turns NeedFillFileArchive on where the archive folder is required.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The database dialog (DatabaseEditView): the database's name, its folder on the server, picked
    /// through the server's file system, and, where the subclass needs one, its file archive's
    /// folder. Submit hands the file archive records to the subclass and closes the dialog; a
    /// failure is shown and the dialog stays open.
    /// </summary>
    public abstract class DatabaseEditViewModelBase : PropertyChangedBase
    {
        protected readonly IServerAdministrator _serverAdministrator;
        protected readonly IDialogService _dialogService;
        protected readonly IRemoteFileSystem _remoteFileSystem;
        protected readonly string _connectionServerName;

        private string _databaseName;
        private string _databaseLocation;
        private string _fileArchiveLocation;

        protected DatabaseEditViewModelBase(IServerAdministrator admin, IConnectionSettingsStore settings, IDialogService dialogService)
        {
            _serverAdministrator = admin;
            _dialogService = dialogService;
            _remoteFileSystem = admin.RemoteFileSystem;
            // The server name is read once, here, from the connection settings; later changes to
            // the settings do not reach this dialog.
            _connectionServerName = settings.ConnectionSettings.Server;

            BrowseDatabaseLocationCommand = new DelegateCommand(BrowseDatabaseLocation);
            SubmitCommand = new DelegateCommand(Submit, CanSubmit);
        }

        /// <summary>
        /// Raised with true only after OnSubmit returns without throwing.
        /// </summary>
        public event EventHandler<bool> CloseRequested;

        public abstract string Title { get; }

        public abstract string DatabaseLocationHeader { get; }

        public virtual bool NeedFillFileArchive => false;

        public ICommand BrowseDatabaseLocationCommand { get; }

        public DelegateCommand SubmitCommand { get; }

        public string DatabaseName
        {
            get { return _databaseName; }
            set
            {
                // Equal values are ignored, so OnDatabaseNameChanged and the submit check run only
                // on a real change.
                if (_databaseName == value)
                    return;
                _databaseName = value;
                NotifyOfPropertyChange(nameof(DatabaseName));
                OnDatabaseNameChanged();
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }

        public string DatabaseLocation
        {
            get { return _databaseLocation; }
            set
            {
                // Unlike DatabaseName there is no equality check, so every set raises the notices,
                // even with the same value.
                _databaseLocation = value;
                NotifyOfPropertyChange(nameof(DatabaseLocation));
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }

        public string FileArchiveLocation
        {
            get { return _fileArchiveLocation; }
            set
            {
                _fileArchiveLocation = value;
                NotifyOfPropertyChange(nameof(FileArchiveLocation));
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }

        protected virtual void OnDatabaseNameChanged()
        {
        }

        protected abstract void OnSubmit(List<FileArchiveRecord> fileArchives);

        /// <summary>
        /// The folder picked, or null when the pick is cancelled.
        /// </summary>
        protected abstract string BrowseDatabaseLocationCore();

        private void BrowseDatabaseLocation()
        {
            var location = BrowseDatabaseLocationCore();
            // A cancelled pick leaves the current location as it was instead of clearing it.
            if (location != null)
                DatabaseLocation = location;
        }

        private bool CanSubmit()
        {
            // Name and location must hold non-blank text, and the archive folder counts only when
            // NeedFillFileArchive is true. With the default false, name "db" and location " " give
            // false, while name "db" and location "x" give true.
            return !string.IsNullOrWhiteSpace(DatabaseName) && !string.IsNullOrWhiteSpace(DatabaseLocation)
                && (!NeedFillFileArchive || !string.IsNullOrWhiteSpace(FileArchiveLocation));
        }

        private void Submit()
        {
            var fileArchives = new List<FileArchiveRecord>();
            // A blank archive folder gives an empty list, which the subclass receives even where
            // no archive is needed.
            if (!string.IsNullOrWhiteSpace(FileArchiveLocation))
                fileArchives.Add(new FileArchiveRecord(FileArchiveLocation));
            try
            {
                // Any exception the subclass lets out is caught below, so CloseRequested is
                // skipped and the typed values remain.
                OnSubmit(fileArchives);
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
                return;
            }
            CloseRequested?.Invoke(this, true);
        }
    }
}
