using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.AttributeEditDialog;
using Welletec.Pilot.MyAdmin.Automation;
using Welletec.Pilot.MyAdmin.CommonInfo;
using Welletec.Pilot.MyAdmin.SearchServer;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The page of an opened database: its name, its organisation structure, its types (the
    /// selected one's details in 005's TypeDetailsView, a new attribute added to it through 005's
    /// AttributeCreateViewModel), its file archives (one added through 005's AddFileArchiveView,
    /// one made writable, files moved through 005's MigrateFilesInArchiveView), its people imported
    /// from the identity provider, its automation scripts and its search services (005's
    /// attribute and draft search); Back returns to the database list.
    /// </summary>
    class DatabasePageViewModel : PropertyChangedBase
    {
        private readonly IDialogService _dialogService;
        private readonly DelegateCommand _addAttributeCommand;
        private List<MType> _types;
        private MType _selectedType;
        private TypeDetailsViewModel _typeDetails;
        private readonly IRemoteFileSystem _remoteFileSystem;
        private readonly IConnectionSettingsStore _connectionSettingsStore;
        private readonly DelegateCommand _setWritableCommand;
        private readonly DelegateCommand _migrateFilesCommand;
        private List<DFileArchiveRecordData> _fileArchives;
        private DFileArchiveRecordData _selectedFileArchive;

        public DatabasePageViewModel(IDatabaseContext databaseContext, OrgStructureViewModel orgStructure,
            INavigationService navigationService, IDialogService dialogService, IRemoteFileSystem remoteFileSystem,
            IConnectionSettingsStore connectionSettingsStore, IAdminContextOwner contextOwner)
        {
            DatabaseContext = databaseContext;
            OrgStructure = orgStructure;
            GoBackCommand = new DelegateCommand(navigationService.BackToDatabaseList);
            Automation = new AutomationListViewModel(dialogService, new AutomationModifier(databaseContext));
            _dialogService = dialogService;
            _addAttributeCommand = new DelegateCommand(AddAttribute, () => SelectedType != null);
            LoadTypes();
            _remoteFileSystem = remoteFileSystem;
            AddFileArchiveCommand = new DelegateCommand(AddFileArchive);
            _setWritableCommand = new DelegateCommand(SetWritable, () => SelectedFileArchive != null && !SelectedFileArchive.IsWritable);
            _migrateFilesCommand = new DelegateCommand(MigrateFiles, () => SelectedFileArchive != null);
            LoadFileArchives();
            _connectionSettingsStore = connectionSettingsStore;
            ImportIdpUsersCommand = new DelegateCommand(ImportIdpUsers);
            SearchServers = new List<SearchServerViewModel>
            {
                new AttrSearchServerViewModel(databaseContext, contextOwner),
                new DraftSearchServerViewModel(databaseContext, contextOwner)
            };
        }

        /// <summary>
        /// The database's search services, shown on the page's Search tab.
        /// </summary>
        public List<SearchServerViewModel> SearchServers { get; }

        /// <summary>
        /// Imports users of the identity provider as people of the database (005's
        /// ImportIdpUserView over ImportIdpUserViewModel): those selected when the dialog is
        /// accepted.
        /// </summary>
        public ICommand ImportIdpUsersCommand { get; }

        private async void ImportIdpUsers()
        {
            var viewModel = new ImportIdpUserViewModel(DatabaseContext, _connectionSettingsStore);
            if (_dialogService.ShowDialog(viewModel.Title, new ImportIdpUserView { DataContext = viewModel }, true, true) != true
                || !viewModel.SubmitCommand.CanExecute(null))
                return;
            try
            {
                viewModel.SubmitCommand.Execute(null);
                await viewModel.Complete();
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
        }

        public List<DFileArchiveRecordData> FileArchives
        {
            get { return _fileArchives; }
            private set
            {
                _fileArchives = value;
                NotifyOfPropertyChange(nameof(FileArchives));
            }
        }

        public DFileArchiveRecordData SelectedFileArchive
        {
            get { return _selectedFileArchive; }
            set
            {
                _selectedFileArchive = value;
                NotifyOfPropertyChange(nameof(SelectedFileArchive));
                _setWritableCommand.RaiseCanExecuteChanged();
                _migrateFilesCommand.RaiseCanExecuteChanged();
            }
        }

        public ICommand AddFileArchiveCommand { get; }

        public ICommand SetWritableCommand => _setWritableCommand;

        public ICommand MigrateFilesCommand => _migrateFilesCommand;

        private void LoadFileArchives()
        {
            FileArchives = DatabaseContext.GetFileArchivesInfo().OrderBy(x => x.CreationDate).ToList();
        }

        private void AddFileArchive()
        {
            var viewModel = new AddFileArchiveViewModel(DatabaseContext, _remoteFileSystem, _dialogService);
            ShowDialog("New file archive", new AddFileArchiveView { ViewModel = viewModel }, h => viewModel.CloseRequested += h);
            LoadFileArchives();
        }

        private void SetWritable()
        {
            try
            {
                DatabaseContext.SetFileArchiveAsWritable(SelectedFileArchive.Id);
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
            LoadFileArchives();
        }

        private void MigrateFiles()
        {
            var viewModel = new MigrateFilesInArchiveViewModel(DatabaseContext, _dialogService, FileArchives, SelectedFileArchive);
            ShowDialog("Move files", new MigrateFilesInArchiveView { ViewModel = viewModel }, h => viewModel.CloseRequested += h);
        }

        private static void ShowDialog(string title, FrameworkElement view, Action<EventHandler<bool>> onCloseRequested)
        {
            var window = new Window
            {
                Title = title,
                Width = 450,
                SizeToContent = SizeToContent.Height,
                Content = view,
                Owner = Application.Current.MainWindow
            };
            onCloseRequested((s, result) => window.DialogResult = result);
            window.ShowDialog();
        }

        public List<MType> Types
        {
            get { return _types; }
            private set
            {
                _types = value;
                NotifyOfPropertyChange(nameof(Types));
            }
        }

        public MType SelectedType
        {
            get { return _selectedType; }
            set
            {
                _selectedType = value;
                NotifyOfPropertyChange(nameof(SelectedType));
                TypeDetails = value == null ? null : new TypeDetailsViewModel(value, DatabaseContext);
                _addAttributeCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The selected type's details, shown by 005's TypeDetailsView.
        /// </summary>
        public TypeDetailsViewModel TypeDetails
        {
            get { return _typeDetails; }
            private set
            {
                _typeDetails = value;
                NotifyOfPropertyChange(nameof(TypeDetails));
            }
        }

        public ICommand AddAttributeCommand => _addAttributeCommand;

        private void LoadTypes()
        {
            Types = DatabaseContext.GetMetadata().Types.Where(x => !x.IsDeleted).OrderBy(x => x.Title).ToList();
        }

        private void AddAttribute()
        {
            var type = SelectedType;
            var previous = type.Attributes.OrderBy(x => x.DisplaySortOrder).LastOrDefault();
            var viewModel = new AttributeCreateViewModel(DatabaseContext, _dialogService, type, previous?.GroupTitle);
            var window = new AttributeCreateWindow(viewModel, _dialogService) { Owner = Application.Current.MainWindow };
            window.ShowDialog();
            LoadTypes();
            SelectedType = Types.FirstOrDefault(x => x.Id == type.Id);
        }

        public IDatabaseContext DatabaseContext { get; }

        public string Name => DatabaseContext.Name;

        public OrgStructureViewModel OrgStructure { get; }

        public AutomationListViewModel Automation { get; }

        public ICommand GoBackCommand { get; }
    }
}
