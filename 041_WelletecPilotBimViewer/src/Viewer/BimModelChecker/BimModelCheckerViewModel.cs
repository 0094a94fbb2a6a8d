/*
 * Runs the model check tab on top of the shared browser list. Journals and folders come from the
 * base class, and one journal at a time opens in a details view. A single toolbar button switches
 * between run and cancel with the selected journal's progress. Every journal is built with this
 * instance as its checker source, so journals can call back through the IModelCheckerSource
 * members, which re-evaluate the commands. Creations, renames and deletions are queued on the
 * journals modifier and take effect at its Apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.BimViewer.Controls.Dialogs;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.BimModelCheckerJournalDetails;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Dialogs;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;
using Welletec.Prism.Commands;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab;
using IDataObject = Welletec.Pilot.SDK.IDataObject;
using LayoutHelper = Welletec.Pilot.VisualElements.Tools.LayoutHelper;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    /// <summary>
    /// The model check side-bar tab's main view model: the coordination model's check journals
    /// ("bim_informationModelCheck" in "bim_informationModelCheckFolder" folders), listed as the clash
    /// journals are, and the checker source its journals and their details call back.
    /// </summary>
    public class BimModelCheckerViewModel : BrowserSideBarViewModel, IModelCheckerSource
    {
        private readonly ISearchResultListener _searchResultListener;
        private readonly IBimModelCheckerService _bimModelCheckerService;
        private readonly ISearchSetTabNavigationService _searchSetTabNavigationService;
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IBimJournalsModifier _bimJournalsModifier;
        /// <summary>
        /// Null until InitializeAsync finds the search sets folder, and still null when the
        /// coordination model has none; every journal is handed this value.
        /// </summary>
        private IDataObject _rootSearchFolder;
        /// <summary>
        /// Kept so that its command can be swapped between _runCommand and _cancelCommand after the
        /// toolbar is built.
        /// </summary>
        private ToolbarButtonItem _runCancelToolbarButton;
        private DelegateCommand _editJournalCommand;
        private DelegateCommand<Guid?> _buildReportCommand;
        private DelegateCommand _runCommand;
        private DelegateCommand _cancelCommand;
        private bool _isInDetails;

        public BimModelCheckerViewModel(IDialogService dialogService, IObjectsRepository repository, IObjectModifier modifier,
            IUpdateDataService updateDataService, ISearchResultListener searchResultListener, IBimModelCheckerService bimModelCheckerService,
            ISearchSetTabNavigationService searchSetTabNavigationService, ITabServiceProvider tabServiceProvider,
            IBimJournalsModifier bimJournalsModifier, IClientInfo clientInfo, IFileProvider fileProvider)
            : base(repository, dialogService, modifier, updateDataService, clientInfo.ConnectionString,
                Resources.InformationModelCheckerTitle, SidebarTabIds.BimModelCheckerTab, fileProvider)
        {
            _searchResultListener = searchResultListener;
            _bimModelCheckerService = bimModelCheckerService;
            _searchSetTabNavigationService = searchSetTabNavigationService;
            _tabServiceProvider = tabServiceProvider;
            _bimJournalsModifier = bimJournalsModifier;
            // The commands must exist first: InitToolbar binds the command fields, which would
            // still be null in the other order.
            InitCommands();
            InitToolbar();

            // GetAvailableReports matches reports by this type's name; with no journal type, it
            // offers none.
            _itemType = bimJournalsModifier.TypeProvider.GetJournalType();
            _folderType = bimJournalsModifier.TypeProvider.GetJournalFolderType();
        }

        public ICommand EditJournalCommand => _editJournalCommand;

        public ICommand BuildReportCommand => _buildReportCommand;

        public BimModelCheckerJournalDetailsViewModel JournalDetails { get; private set; }

        public bool IsInDetails
        {
            get { return _isInDetails; }
            set
            {
                _isInDetails = value;
                NotifyOfPropertyChange(nameof(IsInDetails));
            }
        }

        public override ImageSource CreateMenuIcon => Controls.Themes.Icons.Instance.InformationModelCheck;

        /// <summary>
        /// The journals refer to the coordination model's search sets folder, so it is found before
        /// the journals folder is listed.
        /// </summary>
        public new async Task InitializeAsync(IDataObject coordinationModel, CancellationToken ct)
        {
            // Child objects are loaded on the dialog dispatcher, and the wait can be cancelled
            // through ct.
            var children = await _repository.GetObjectsAsync(coordinationModel.Children.ToArray(), _dialogService.Dispatcher, ct);
            var searchSetFolderType = _bimJournalsModifier.TypeProvider.GetSearchSetTFolderType();
            // Without a search set folder type, no child matches, so the folder stays null.
            _rootSearchFolder = children.FirstOrDefault(x => searchSetFolderType != null && x.Type.Id == searchSetFolderType.Id);
            // The base listing runs last so that the journals it creates get the folder. Because
            // this method is declared with new, it runs only when called on this type, not through
            // a base-typed reference.
            await base.InitializeAsync(coordinationModel, ct);
        }

        #region IModelCheckerSource

        public void Invalidate()
        {
            InvalidateCommands();
        }

        public void FallIntoJournal(BimModelCheckerJournal journal)
        {
            // The previous details are disposed before being replaced, so only one details view
            // model is alive at a time.
            JournalDetails?.Dispose();
            JournalDetails = new BimModelCheckerJournalDetailsViewModel(journal, _repository, this, _searchResultListener,
                _bimModelCheckerService, _dialogService);
            JournalDetails.Update(journal);
            NotifyOfPropertyChange(nameof(JournalDetails));
            IsInDetails = true;
        }

        public void CloseDetails()
        {
            // The view leaves details before its view model is disposed and cleared.
            IsInDetails = false;
            JournalDetails?.Dispose();
            JournalDetails = null;
            NotifyOfPropertyChange(nameof(JournalDetails));
        }

        public List<IReportItem> GetAvailableReports()
        {
            string journalsType = _itemType?.Name;
            // Only reports that list the journal type's name among their source types are offered,
            // sorted by name with NaturalComparer.
            return journalsType == null
                ? new List<IReportItem>()
                : _repository.GetReportItems().Where(x => x.SourceTypesNames.Contains(journalsType))
                    .OrderBy(x => x.Name, new NaturalComparer()).ToList();
        }

        /// <summary>
        /// A journal whose check ended: its open details read the new results.
        /// </summary>
        public void SetLoaded(BimModelCheckerJournal journal)
        {
            // Compares by reference: only details showing this very journal object reread it.
            if (JournalDetails != null && JournalDetails.JournalSource == journal)
                JournalDetails.Update(journal);
            InvalidateCommands();
        }

        /// <summary>
        /// The live set of unloaded model parts, kept by the list as parts unload and load.
        /// </summary>
        public HashSet<Guid> GetUnloadedParts()
        {
            // Returns the field itself, so the caller sees later changes, and any change the
            // caller makes alters the list's own set.
            return _unloadedParts;
        }

        public List<IDataObject> OpenSearchSet()
        {
            return _dialogService.ShowSearchSetSelectionDialog(_repository, _coordinationModelId);
        }

        public void JournalCreated(BimModelCheckerJournal journal)
        {
            InvalidateCommands();
        }

        public void SetRunButton(Guid selectedItemId)
        {
            // The button swaps only when the call concerns the selected item; calls about other
            // journals just re-evaluate the commands.
            if (SelectedItem?.Id == selectedItemId)
                _runCancelToolbarButton?.WithCommand(_runCommand);
            InvalidateCommands();
        }

        public void SetCancelButton(Guid selectedItemId)
        {
            if (SelectedItem?.Id == selectedItemId)
                _runCancelToolbarButton?.WithCommand(_cancelCommand);
            InvalidateCommands();
        }

        #endregion

        /// <summary>
        /// Folders in the selection are skipped here.
        /// </summary>
        private IEnumerable<BimModelCheckerJournal> SelectedJournals => SelectedItems.OfType<BimModelCheckerJournal>();

        /// <summary>
        /// The journal the edit and report commands act on: the one whose details are open, else the
        /// single selected one.
        /// </summary>
        private BimModelCheckerJournal CurrentJournal => IsInDetails
            ? JournalDetails?.JournalSource
            : (SelectedItems.Count() == 1 ? SelectedItem as BimModelCheckerJournal : null);

        private void InitToolbar()
        {
            ToolbarItems.Clear();
            IToolbarBuilder builder = new ToolbarBuilder(ToolbarItems);
            InitSortToolbar(ref builder);
            InitCreateToolbar(ref builder);
            builder.AddSeparator();
            // The button is kept as a ToolbarButtonItem so that WithCommand can be called on it
            // again later.
            _runCancelToolbarButton = (ToolbarButtonItem)builder.AddButtonItem("miRunOrCancelValidation")
                .WithCommand(_runCommand).WithShowCaption(false);
            builder.AddButtonItem("miEditJournal").WithCommand(_editJournalCommand).WithShowCaption(false);
            InitCopyLinkToolbar(ref builder);
            builder.AddSeparator();
            InitCopyPastToolbar(ref builder);
            builder.AddSeparator();
            InitSharingToolbar(ref builder);
            InitDeleteToolbar(ref builder);
        }

        protected override void InitCommands()
        {
            base.InitCommands();
            _editJournalCommand = new DelegateCommand(EditJournal, CanEditJournal)
            {
                Icon = Welletec.Pilot.Theme.Icons.Instance.EditIcon,
                Caption = Resources.EditJournal
            };
            // No CanExecute is given, so the command stays enabled; BuildReport ignores a null
            // report id.
            _buildReportCommand = new DelegateCommand<Guid?>(BuildReport);
            // The selection is copied first, so the loop walks a fixed list even if starting a
            // journal changes SelectedItems.
            _runCommand = new DelegateCommand(() => { foreach (var journal in SelectedJournals.ToList()) journal.RunJournal(); }, CanRun)
            {
                Caption = Resources.RunValidation,
                Icon = Welletec.Pilot.Theme.Icons.Instance.PlayIcon
            };
            _cancelCommand = new DelegateCommand(() => { foreach (var journal in SelectedJournals.ToList()) journal.CancelJournalValidation(); }, CanCancel)
            {
                Caption = Resources.CancelValidation,
                Icon = Welletec.Pilot.Theme.Icons.Instance.StopIcon
            };
        }

        public override void InvalidateCommands()
        {
            base.InvalidateCommands();
            // The base commands refresh first, then this tab's own three.
            _editJournalCommand.RaiseCanExecuteChanged();
            _runCommand.RaiseCanExecuteChanged();
            _cancelCommand.RaiseCanExecuteChanged();
        }

        public override void OnSelectedItemChanged()
        {
            base.OnSelectedItemChanged();
            // With one journal selected, the button shows cancel while that journal runs and run
            // otherwise. With several items selected, or a folder, it keeps its last command.
            if (SelectedItems.Count() == 1 && SelectedItem is BimModelCheckerJournal journal)
                _runCancelToolbarButton?.WithCommand(journal.IsInProgress ? _cancelCommand : _runCommand);
            InvalidateCommands();
        }

        /// <summary>
        /// True only when the selection holds at least one journal and nothing else, none of them
        /// running, and the person has Edit rights on each. For example, two idle journals the
        /// person may edit give true, and adding a folder to the selection gives false.
        /// </summary>
        private bool CanRun() => SelectedJournals.Any() && SelectedItems.All(x => x is BimModelCheckerJournal journal
            && !journal.IsInProgress && _bimModelCheckerService.HasRightsToEditBimModelCheckerItem(journal.Id.Value));

        /// <summary>
        /// The mirror of CanRun: every selected item must be a running journal the person may edit.
        /// </summary>
        private bool CanCancel() => SelectedJournals.Any() && SelectedItems.All(x => x is BimModelCheckerJournal journal
            && journal.IsInProgress && _bimModelCheckerService.HasRightsToEditBimModelCheckerItem(journal.Id.Value));

        private bool CanEditJournal()
        {
            var journal = CurrentJournal;
            // Editing needs one current journal that is not running, plus Edit rights on it.
            return journal != null && !journal.IsInProgress && _bimModelCheckerService.HasRightsToEditBimModelCheckerItem(journal.Id.Value);
        }

        private void EditJournal()
        {
            var journal = CurrentJournal;
            if (journal != null)
                ShowJournalEditDialog(journal);
        }

        /// <summary>
        /// The journal edits itself in the dialog: its Save and Cancel write or drop the changes and
        /// close the dialog with its result (its CloseResult bound to the dialog's result).
        /// </summary>
        private bool? ShowJournalEditDialog(BimModelCheckerJournal journal)
        {
            var window = new BimModelCheckerJournalEditDialog
            {
                Title = journal.Name,
                Content = journal,
                DataContext = journal,
                Owner = LayoutHelper.GetOwnerWindow(),
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            window.SetBinding(BimPureWindow.DialogResultProperty, new Binding(nameof(CloseResult)) { Source = journal });
            return window.ShowDialog();
        }

        private void BuildReport(Guid? reportId)
        {
            if (!reportId.HasValue)
                return;
            // In details, only the journal shown is reported; otherwise, every selected journal
            // is.
            var journals = IsInDetails && JournalDetails != null ? new[] { JournalDetails.JournalSource } : SelectedJournals;
            // Running journals are left out, so the report can receive an empty id array; ids are
            // boxed to objects for ShowElement.
            var ids = journals.Where(x => !x.IsInProgress).Select(x => (object)x.Id).ToArray();
            _tabServiceProvider.ShowElement(reportId.Value, DateTime.MinValue, ids);
        }

        /// <summary>
        /// Each listed journal is built from its data object and receives this view model in two
        /// argument positions.
        /// </summary>
        protected override IBrowserItem CreateItem(IDataObject source) => new BimModelCheckerJournal(source, _coordinationModelId,
            _rootSearchFolder, _searchSetTabNavigationService, _bimModelCheckerService, this, _bimJournalsModifier, _repository,
            _dialogService.Dispatcher, _dialogService, this);

        /// <summary>
        /// A new journal stands only in memory until its Save in the edit dialog creates it in the
        /// open folder; the returned id lets the list select it once it appears.
        /// </summary>
        protected override (Guid, bool) CreateNewItemCore()
        {
            var id = Guid.NewGuid();
            // The journal is placed in the folder currently open, under the default item name.
            var journal = new BimModelCheckerJournal(id, GetItemDefaultName(), _currentDirectory.Id, _coordinationModelId,
                _rootSearchFolder, _searchSetTabNavigationService, _bimModelCheckerService, this, _bimJournalsModifier, _repository,
                _dialogService.Dispatcher, _dialogService, this);
            // Only a dialog closed with true counts as created; any other result drops the
            // in-memory journal.
            if (ShowJournalEditDialog(journal) == true)
                JournalCreated(journal);
            // The id is returned either way with false as the second value, whereas
            // CreateNewFolderCore returns true after applying its folder.
            return (id, false);
        }

        protected override (Guid, bool) CreateNewFolderCore()
        {
            var id = Guid.NewGuid();
            // A folder needs no dialog: it is queued under the default name and applied at once.
            _bimJournalsModifier.CreateJournalFolder(id, _currentDirectory.Id, GetFolderDefaultName());
            _bimJournalsModifier.Apply();
            return (id, true);
        }

        protected override bool CanCreateItem()
        {
            // Creating needs both the root and the open directory, plus the Create right on the
            // open one.
            return _rootDirectory != null && _currentDirectory != null
                && _bimModelCheckerService.HasRightsToCreateBimModelCheckerItem(_currentDirectory.Id);
        }

        protected override void DeleteItem()
        {
            // CanDelete is checked again here, so a call made while the command state is out of
            // date does nothing.
            if (!CanDelete())
                return;
            var names = SelectedItems.Select(x => x.Name).ToList();
            // One selected item puts its name in the confirmation; three selected items put the
            // count 3 there instead.
            var confirmation = names.Count == 1
                ? string.Format(Resources.DeleteJournalConfirmationFormatString, names[0])
                : string.Format(Resources.DeleteMultipleJournalsConfirmationFormatString, names.Count);
            if (_dialogService.AskDeleteConfirmation(confirmation) != true)
                return;
            // The selection is copied before queuing, and one Apply after the loop sends all the
            // deletions together.
            foreach (var item in SelectedItems.ToList())
                _bimJournalsModifier.DeleteItem(item.Id.Value);
            _bimJournalsModifier.Apply();
        }

        protected override bool CanDelete()
        {
            // Deletion requires that no selected journal is running, and it reuses the Create
            // right on the open directory. Selected folders pass the running check because
            // SelectedJournals skips them.
            return SelectedItems.Any() && SelectedJournals.All(x => !x.IsInProgress) && CanCreateItem();
        }

        protected override bool CanEdit()
        {
            // Renaming needs a single selected item with an id, no rename already under way, an
            // item that is not a running journal, and the Edit right on it.
            return SelectedItems.Count() == 1 && SelectedItem?.Id != null && !IsEditing
                && !(SelectedItem is BimModelCheckerJournal journal && journal.IsInProgress)
                && _bimModelCheckerService.HasRightsToEditBimModelCheckerItem(SelectedItem.Id.Value);
        }

        /// <summary>
        /// Renames the selected journal or folder; a journal keeps its auto-run flag.
        /// </summary>
        protected override void SaveChanges()
        {
            if (SelectedItem == null || SelectedItems.Count() > 1)
                return;
            // Editing mode ends before the base class saves the change.
            IsEditing = false;
            base.SaveChanges();
            var id = SelectedItem.Id.Value;
            if (SelectedItem is BimModelCheckerJournal journal)
            {
                // The auto-run flag is read from the source's startAutomatically attribute. A
                // missing source or attribute, or a null value, gives false. Convert.ToBoolean
                // reads bool values, reads nonzero numbers as true, parses "True" and "False"
                // strings, and throws on any other string.
                var autoRun = journal.Source != null && journal.Source.Attributes.TryGetValue("startAutomatically", out var value)
                    && value != null && Convert.ToBoolean(value);
                // The state passed along holds the source's display name, which is the name before
                // this rename, and the same flag.
                _bimJournalsModifier.EditJournal(id, journal.Name, autoRun,
                    new BimModelCheckerJournalState { Name = journal.Source?.DisplayName, AutoRunFlag = autoRun });
            }
            else
            {
                _bimJournalsModifier.EditJournalFolder(id, SelectedItem.Name);
            }
            _bimJournalsModifier.Apply();
            // The view is refreshed so that its sorting and filtering see the new name.
            ItemsSource.View?.Refresh();
        }

        protected override void NavigateToSelectedItem(IBrowserItem item)
        {
            if (item is BimModelCheckerJournal journal)
            {
                // Navigating selects the journal and opens its details; folders are not handled
                // here.
                SelectedItem = item;
                FallIntoJournal(journal);
            }
        }

        public override void OnItemRemoved(IDataObject dataObject)
        {
            // Only the open details react here: they close when their journal's object is removed.
            if (JournalDetails?.JournalSource?.Id == dataObject.Id)
                CloseDetails();
        }
    }
}
