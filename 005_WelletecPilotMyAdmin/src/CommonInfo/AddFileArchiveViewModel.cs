using System;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.CommonInfo
{
    /// <summary>
    /// The new file archive dialog of an opened database (AddFileArchiveView): the archive's name
    /// and its folder on the server, picked through the server's file system. Submit adds the
    /// archive to the database and closes the dialog; a failure is shown and the dialog stays.
    /// </summary>
    public class AddFileArchiveViewModel : PropertyChangedBase
    {
        private readonly IDatabaseContext _databaseContext;
        private readonly IRemoteFileSystem _remoteFileSystem;
        private readonly IDialogService _dialogService;
        private string _name;
        private string _path;

        public AddFileArchiveViewModel(IDatabaseContext databaseContext, IRemoteFileSystem remoteFileSystem, IDialogService dialogService)
        {
            _databaseContext = databaseContext;
            _remoteFileSystem = remoteFileSystem;
            _dialogService = dialogService;
            BrowseCommand = new DelegateCommand(Browse);
            SubmitCommand = new DelegateCommand(Submit, () => !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(Path));
        }

        /// <summary>
        /// The dialog is done: true when the archive was added.
        /// </summary>
        public event EventHandler<bool> CloseRequested;

        public DelegateCommand BrowseCommand { get; }

        public DelegateCommand SubmitCommand { get; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyOfPropertyChange(nameof(Name));
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The archive's folder on the server.
        /// </summary>
        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                NotifyOfPropertyChange(nameof(Path));
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }

        private void Browse()
        {
            var path = Path;
            if (_dialogService.ShowServerFolderPickerDialog(_remoteFileSystem, Properties.Resources.BrowseFolders,
                    Properties.Resources.BrowseFolders, false, ref path, out FileSystemNode _) == true)
                Path = path;
        }

        private void Submit()
        {
            try
            {
                _databaseContext.AddFileArchiveToDatabase(Name, new FileArchiveRecord(Path));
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
