/*
 * Holds the editable state of one model-checker journal shown as a browser item: a tree of
 * analytic schema folders and schemas under a single root folder, where each schema carries an
 * applicability list and a requirement list of search-set items. The constructors wire commands,
 * build three toolbars bound to those commands, and then either load the tree from repository
 * objects (existing journal) or create an empty root (new journal). Edits happen in memory: the
 * selection properties drive which commands are enabled, `Save` writes everything through
 * `IBimJournalsModifier`, and `Cancel` rolls back to the last snapshot. The same object also runs
 * and cancels the server-side check, and `Update` refreshes its state, progress, counts and status
 * text from the journal's attributes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimIds;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.AsyncServices;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Prism.Commands;
using Microsoft.Win32;
using Xbim.InformationSpecifications;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    /// <summary>
    /// Serves as its own save, cancel and command source for the model checker, so the parent can
    /// call `Save`, `Cancel` and `InvalidateCommands` directly on a journal.
    /// </summary>
    public class BimModelCheckerJournal : BrowserItem, IBimModelCheckerCanSaveData, IBimModelCheckerCanCancelData, IBimModelCheckerCommandSource
    {
        /// <summary>
        /// Display name given to the root folder view model in both `InitializeNew` and `LoadFrom`;
        /// the stored name of the root object is not read.
        /// </summary>
        public const string ROOT_NAME = "root";

        /// <summary>
        /// Bound to the schema-tree toolbar; filled by `InitToolbar`, which clears it first so a
        /// rebuild does not duplicate buttons.
        /// </summary>
        public ObservableCollection<IToolbarItem> ToolbarItems { get; } = new ObservableCollection<IToolbarItem>();
        /// <summary>
        /// Filled by `InitApplicabilityToolbar` with add, remove and preview buttons for the
        /// selected schema's applicability list.
        /// </summary>
        public ObservableCollection<IToolbarItem> ApplicabilityToolbarItems { get; } = new ObservableCollection<IToolbarItem>();
        /// <summary>
        /// Filled by `InitCheckRulesToolbar` with the same three buttons, but bound to the
        /// requirement-list commands.
        /// </summary>
        public ObservableCollection<IToolbarItem> CheckRulesToolbarItems { get; } = new ObservableCollection<IToolbarItem>();

        private ToolbarButtonItem _createAnalyticSchemaButton;
        private ToolbarButtonItem _createAnalyticSchemaFolderButton;
        private ToolbarButtonItem _deleteToolbarButtonItem;
        private ToolbarButtonItem _importIdsButton;
        private DelegateCommand _createAnalyticSchemaCommand;
        private DelegateCommand _createAnalyticSchemaFolderCommand;
        private DelegateCommand _openIdsCommand;
        private DelegateCommand _deleteAnalyticSchemaItemCommand;

        private ToolbarButtonItem _openCheckRule;
        private ToolbarButtonItem _deleteCheckRule;
        private ToolbarButtonItem _navigateToCheckRule;
        private DelegateCommand _openCheckRuleCommand;
        private DelegateCommand _deleteCheckRuleItemCommand;
        private DelegateCommand _navigateToCheckRuleCommand;

        private ToolbarButtonItem _openApplicabilitySearchSet;
        private ToolbarButtonItem _deleteApplicability;
        private ToolbarButtonItem _navigateToApplicability;
        private DelegateCommand _deleteApplicabilityCommand;
        private DelegateCommand _openApplicabilityCommand;
        private DelegateCommand _navigateToApplicabilityCommand;

        /// <summary>
        /// Takes the journal to open as its command parameter and hands it to the parent's
        /// `FallIntoJournal`.
        /// </summary>
        private DelegateCommand<BimModelCheckerJournal> _fallIntoJournalCommand;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _saveCommand;

        private BimModelCheckerAnalyticSchemaSelectionMode _schemaSelectionMode;
        private BimModelCheckerTreeItemBase _selectedItem;
        private BimModelCheckerSearchItem _selectedCheckRule;
        private BimModelCheckerSearchItem _selectedApplicability;
        /// <summary>
        /// Multi-selection used only by `DeleteAnalyticSchemaItem`; it is separate from
        /// `_selectedItem`, which drives the create commands and the enabled state of delete.
        /// </summary>
        private List<BimModelCheckerTreeItemBase> _selectedSchemaItems = new List<BimModelCheckerTreeItemBase>();

        private ISearchSetTabNavigationService _searchService;
        private Guid _coordinationModelId;
        /// <summary>
        /// Set only by the constructor for new journals; `Save` passes it to `CreateJournal` as the
        /// place to create the journal.
        /// </summary>
        private Guid _parentId;
        /// <summary>
        /// Its `Id` is handed to the IDS parser in `OpenIds` as the place where imported search
        /// sets belong.
        /// </summary>
        private IDataObject _rootSearchFolder;

        private bool _isInProgress;
        private IBimModelCheckerService _modelCheckerService;
        private IModelCheckerSource _modelCheckerParent;
        private IBimJournalsModifier _journalsModifier;
        private IObjectsRepository _repository;
        private IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Last data object passed to `Update`; it stays null for a new journal until the first
        /// update arrives, and `GetCheckResults`, `CancelJournalValidation` and `Cancel` all check
        /// for that.
        /// </summary>
        private IDataObject _source;

        /// <summary>
        /// Snapshot of name and auto-run flag as last loaded or saved; `Cancel` restores from it,
        /// `Save` hands it to `EditJournal` and then replaces it, and it is null for a new journal
        /// before its first save.
        /// </summary>
        private BimModelCheckerJournalState _currentState;

        private IDialogService _dialogService;
        private string _error;
        /// <summary>
        /// Created on the first IDS import and reused by later imports, so several files can be
        /// collected into one state; `Save` writes it out and resets it to null.
        /// </summary>
        private IdsImportState _idsImportState;
        /// <summary>
        /// Set by `DeleteAnalyticSchemaItem`; when set, `Cancel` rebuilds the whole tree from
        /// `_source`, because deletions are not rolled back by `RootNodeViewModel.Cancel`.
        /// </summary>
        private bool _treeChanged;
        /// <summary>
        /// Chooses between `CreateJournal` and `EditJournal` in `Save`; `SaveAll` and `Close` clear
        /// it.
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// Starts as the source's creation time in local time and is replaced by the `updated`
        /// attribute in `SetUpdated`.
        /// </summary>
        private DateTime _date;
        public override DateTime? Date => _date;

        private bool _noSelection = true;
        /// <summary>
        /// `Guid.Empty` means no server operation is known, which makes `InvalidateState` skip the
        /// server query and take its simpler branch.
        /// </summary>
        private Guid _operationId = Guid.Empty;
        /// <summary>
        /// Starts as Queued, so a journal that has not been updated yet counts as in progress for
        /// `IsProgressState`.
        /// </summary>
        private ServerOperationStatus? _state = ServerOperationStatus.Queued;
        private string _currentStatus = Resources.DetectionStateStopped;
        /// <summary>
        /// Only cancelled and disposed in `Dispose`.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private int? _failed;
        /// <summary>
        /// Null rather than zero when nothing has been counted; `SetProgress` maps zero counts to
        /// null.
        /// </summary>
        private int? _successes;

        /// <summary>
        /// Constructor for a journal that already exists in the repository; the base class takes
        /// the data object.
        /// </summary>
        public BimModelCheckerJournal(IDataObject source, Guid coordinationModelId,
            IDataObject rootSearchFolder,
            ISearchSetTabNavigationService searchSetTabNavigationService,
            IBimModelCheckerService bimModelCheckerService,
            IModelCheckerSource modelCheckerParent,
            IBimJournalsModifier journalsModifier,
            IObjectsRepository repository,
            IContextThreadDispatcher dispatcher,
            IDialogService dialogService,
            IBrowserCommandSource browserCommandSource)
            : base(source, browserCommandSource)
        {
            _isNew = false;
            _searchService = searchSetTabNavigationService;
            _coordinationModelId = coordinationModelId;
            _rootSearchFolder = rootSearchFolder;
            _modelCheckerService = bimModelCheckerService;
            _modelCheckerParent = modelCheckerParent;
            _journalsModifier = journalsModifier;
            _repository = repository;
            _dispatcher = dispatcher;
            _dialogService = dialogService;

            // Commands must exist before the toolbar builders run, because `WithCommand` receives
            // the field values. They must also exist before `InvalidateBindings`, which calls
            // `InvalidateCommands` on every field.
            CreateCommands();
            InitToolbar();
            InitCheckRulesToolbar();
            InitApplicabilityToolbar();
            // Assigning `IsInProgress` inside this call also calls
            // `_modelCheckerParent.Invalidate`, so the parent must already be assigned above.
            InvalidateBindings();
            // `LoadFrom` is async void, so the constructor returns before the tree is built. If
            // the source has no children, `RootNodeViewModel` stays null.
            LoadFrom(source);
        }

        /// <summary>
        /// Constructor for a journal that exists only in memory; it is created in the repository on
        /// the first `Save` under `parentId`.
        /// </summary>
        public BimModelCheckerJournal(Guid id,
            string name,
            Guid parentId,
            Guid coordinationModelId,
            IDataObject rootSearchFolder,
            ISearchSetTabNavigationService searchSetTabNavigationService,
            IBimModelCheckerService bimModelCheckerService,
            IModelCheckerSource modelCheckerParent,
            IBimJournalsModifier journalsModifier,
            IObjectsRepository repository,
            IContextThreadDispatcher dispatcher,
            IDialogService dialogService,
            IBrowserCommandSource browserCommandSource) 
            : base(browserCommandSource)
        {
            _isNew = true;
            Name = name;
            Id = id;
            _parentId = parentId;
            _searchService = searchSetTabNavigationService;
            _coordinationModelId = coordinationModelId;
            _rootSearchFolder = rootSearchFolder;
            _modelCheckerService = bimModelCheckerService;
            _modelCheckerParent = modelCheckerParent;
            _journalsModifier = journalsModifier;
            _repository = repository;
            _dispatcher = dispatcher;
            _dialogService = dialogService;

            CreateCommands();
            InitToolbar();
            InitCheckRulesToolbar();
            InitApplicabilityToolbar();
            InvalidateBindings();
            // Gives the new journal an empty root folder so the create commands have a parent even
            // before anything is selected.
            InitializeNew();
        }

        /// <summary>
        /// Written by `Save` through `CreateJournal` or `EditJournal`, and reset from
        /// `_currentState` by `Cancel`.
        /// </summary>
        public bool AutoRun { get; set; }

        public string FilterString { get; set; }

        public BimModelCheckerAnalyticSchemaFolder RootNodeViewModel { get; protected set; }

        public ICommand SaveCommand => _saveCommand;

        public ICommand CancelCommand => _cancelCommand;

        /// <summary>
        /// False only when something other than a schema is selected, such as a folder. It is
        /// notified from the `SelectedItem` setter because it is derived from `_selectedItem`.
        /// </summary>
        public bool IsNoDataItemSelected => _selectedItem == null || _selectedItem is BimModelCheckerAnalyticSchema;

        public bool NoSelection
        {
            get { return _noSelection; }
            // Notifies and re-evaluates commands even when the value is unchanged.
            set
            {
                _noSelection = value;
                NotifyOfPropertyChange(nameof(NoSelection));
                InvalidateCommands();
            }
        }

        public BimModelCheckerAnalyticSchemaSelectionMode SelectedItemType
        {
            get { return _schemaSelectionMode; }
            set
            {
                _schemaSelectionMode = value;
                NotifyOfPropertyChange(nameof(SelectedItemType));
                InvalidateCommands();
            }
        }

        public BimModelCheckerTreeItemBase SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            // If the new item is neither a schema nor a folder, `NoSelection` and
            // `SelectedItemType` keep their previous values, while the item itself is still
            // stored.
            set
            {
                // Skips all notifications when the same item is selected again.
                if (_selectedItem == value) return;

                _selectedItem = value;
                if (_selectedItem == null)
                {
                    NoSelection = true;
                    SelectedItemType = BimModelCheckerAnalyticSchemaSelectionMode.None;
                }
                else if (_selectedItem is BimModelCheckerAnalyticSchema)
                {
                    NoSelection = false;
                    SelectedItemType = BimModelCheckerAnalyticSchemaSelectionMode.Schema;
                }
                else if (_selectedItem is BimModelCheckerAnalyticSchemaFolder)
                {
                    NoSelection = false;
                    SelectedItemType = BimModelCheckerAnalyticSchemaSelectionMode.SchemaFolder;
                }

                NotifyOfPropertyChange(nameof(IsNoDataItemSelected));
                NotifyOfPropertyChange(nameof(SelectedItem));
                InvalidateCommands();
            }
        }

        public List<BimModelCheckerTreeItemBase> SelectedSchemaItems
        {
            get { return _selectedSchemaItems; }
            // Replaces the list without re-evaluating commands; the delete command's enabled state
            // depends on `SelectedItem`, not on this list.
            set { _selectedSchemaItems = value; }
        }

        public BimModelCheckerSearchItem SelectedCheckRule
        {
            get
            {
                return _selectedCheckRule;
            }

            set
            {
                // The navigate and delete commands check this value together with the per-row
                // `IsSelectedVM` flags, so they are re-evaluated on every change.
                if (_selectedCheckRule == value) return;
                _selectedCheckRule = value;
                NotifyOfPropertyChange(nameof(SelectedCheckRule));
                InvalidateCommands();
            }
        }

        public BimModelCheckerSearchItem SelectedApplicability
        {
            get
            {
                return _selectedApplicability;
            }

            set
            {
                // Same pattern as `SelectedCheckRule`, driving the applicability navigate and
                // delete commands.
                if (_selectedApplicability == value) return;
                _selectedApplicability = value;
                NotifyOfPropertyChange(nameof(SelectedApplicability));
                InvalidateCommands();
            }
        }

        public ICommand FallIntoCommand => _fallIntoJournalCommand;

        public bool IsInProgress
        {
            get { return _isInProgress; }
            // Has no equality guard, so assigning the current value still notifies the parent and
            // refreshes commands; `InvalidateBindings` relies on this.
            set
            {
                _isInProgress = value;
                NotifyOfPropertyChange(nameof(IsInProgress));
                _modelCheckerParent.Invalidate();
                InvalidateCommands();
            }
        }

        public int? Failed
        {
            get { return _failed; }
            // Set by `SetProgress` from the progress array, and reset to null at the start of
            // `RunJournal`.
            set
            {
                _failed = value;
                NotifyOfPropertyChange(nameof(Failed));
            }
        }

        public int? Successes
        {
            get { return _successes; }
            set
            {
                _successes = value;
                NotifyOfPropertyChange(nameof(Successes));
            }
        }

        /// <summary>
        /// The self-assignment of `IsInProgress` is there for its setter's side effects; the second
        /// call then refreshes every bound property.
        /// </summary>
        public void InvalidateBindings()
        {
            IsInProgress = _isInProgress;
            NotifyOfAllPropertiesChanged();
        }

        /// <summary>
        /// The order matters: `SetUpdated` runs second and overwrites `CurrentStatus` with the
        /// timestamp whenever an `updated` attribute exists, replacing any percentage text set by
        /// `SetProgress`.
        /// </summary>
        public void ReadAttributes(IDataObject source)
        {
            SetProgress(source);
            SetUpdated(source);
        }        

        /// <summary>
        /// `Id.Value` throws if `Id` has no value, so this must run after the constructor has
        /// assigned `Id`. The root's parent is the journal itself.
        /// </summary>
        public void InitializeNew()
        {
            RootNodeViewModel = _modelCheckerService.CreateAnalyticSchemaFolder(Guid.NewGuid(), Id.Value, ROOT_NAME, true);
            RootNodeViewModel.IsRoot = true;
        }

        /// <summary>
        /// Rebuilds the tree from the repository: the journal's direct children are fetched, the
        /// first one of the analytic-schema-folder type becomes the root, and its descendants are
        /// attached depth-first. It is also called again by `Cancel` after deletions.
        /// </summary>
        public async void LoadFrom(IDataObject source)
        {
            try
            {
                // A journal object with no children leaves the current tree untouched and also
                // skips `Update`.
                if (!source.Children.Any())
                {
                    return;
                }
                var children = await _repository.GetObjectsAsync(source.Children.ToArray(), _dispatcher);
                // `First` throws `InvalidOperationException` when no child has the folder type;
                // that exception reaches the catch below.
                var root = children.First(x =>
                    x.Type.Id == _journalsModifier.TypeProvider.GetAnalyticSchemaFolderType().Id);

                // The root keeps its stored id and parent id, so saving it edits the existing
                // object, but it always gets `ROOT_NAME` as its name.
                RootNodeViewModel = _modelCheckerService.CreateAnalyticSchemaFolder(root.Id,
                    root.ParentId,
                    ROOT_NAME, 
                    false);
                RootNodeViewModel.IsRoot = true;
                _date = source.Created.ToLocalTime();
                
                // Children are awaited one at a time, so items are added in the order of
                // `Children`.
                foreach (var child in root.Children)
                {
                    await LoadRecursive(child, RootNodeViewModel, _repository, _dispatcher);
                }
                InvalidateCommands();
                InvalidateBindings();
                // `Update` stores the source, reads the operation id and progress, and evaluates
                // the server state, so it has to come after the tree exists.
                Update(source);
                // A missing attribute leaves `autoRun` null, which gives a false flag;
                // `Convert.ToBoolean` accepts a stored bool or a "true"/"false" string.
                source.Attributes.TryGetValue("startAutomatically", out var autoRun);
                _currentState = new BimModelCheckerJournalState
                {
                    Name = source.DisplayName,
                    AutoRunFlag = autoRun != null && Convert.ToBoolean(autoRun),
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads one node and, for a folder, recurses into its children; objects of any other type
        /// are skipped and add nothing. Each node costs one repository fetch.
        /// </summary>
        private async Task LoadRecursive(Guid id, BimModelCheckerAnalyticSchemaFolder parent, IObjectsRepository objectsRepository, IContextThreadDispatcher dispatcher)
        {
            var dataObject = await objectsRepository.GetObjectAsync(id, dispatcher);
            if (dataObject.Type.Id == _journalsModifier.TypeProvider.GetAnalyticSchemaFolderType().Id)
            {
                var folder = _modelCheckerService.CreateAnalyticSchemaFolder(dataObject.Id,
                    dataObject.ParentId,
                    dataObject.DisplayName, 
                    false);

                parent.AddItem(folder);
                foreach (var child in dataObject.Children)
                {
                    await LoadRecursive(child, folder, objectsRepository, dispatcher);
                }
            }
            else if (dataObject.Type.Id == _journalsModifier.TypeProvider.GetAnalyticSchemaType().Id)
            {
                // Missing attributes become an empty description and -1 for both occurrence
                // bounds, the same values `CreateAnalyticSchema` uses for a new schema.
                dataObject.Attributes.TryGetValue("description", out var description);
                dataObject.Attributes.TryGetValue("minOccures", out var minOccures);
                dataObject.Attributes.TryGetValue("maxOccures", out var maxOccures);

                // The `(long)` casts unbox, so a stored occurrence value must be a boxed `long`; a
                // boxed `int` would throw `InvalidCastException`.
                var check = _modelCheckerService.CreateAnalyticSchema(dataObject.Id,
                    dataObject.ParentId,
                    dataObject.DisplayName,
                    description?.ToString() ?? string.Empty,
                    minOccures != null ? (long) minOccures : -1,
                    maxOccures != null ? (long)maxOccures : -1,
                    false);
                // Relation names start with a role prefix and may end with ":" and a cardinality;
                // with no suffix or an unparsable one the cardinality stays Expected.
                var applicabilityRelations = dataObject.Relations.Where(x => x.Name.StartsWith("bimMCApplicability"));
                // Each relation's target is a search-set object fetched below; the prefix decides
                // which of the two lists it goes to.
                var requirementRelations = dataObject.Relations.Where(x => x.Name.StartsWith("bimMCRequirement"));
                var applicabilitiesRes = new List<BimModelCheckerSearchItem>();
                var requirementsRes = new List<BimModelCheckerSearchItem>();
                foreach (var applicabilityRel in applicabilityRelations)
                {
                    var applicability = await _repository.GetObjectAsync(applicabilityRel.TargetId, _dispatcher);
                    // For example, a relation named "bimMCApplicability:X" splits into two parts,
                    // and "X" is parsed by name into `cardinality`; a plain "bimMCApplicability"
                    // gives one part and keeps Expected.
                    var split = applicabilityRel.Name.Split(':');
                    var cardinality = BimCardinality.Expected;
                    if (split.Count() == 2)
                    {
                        Enum.TryParse(split[1], out cardinality);
                    }
                    applicability.Attributes.TryGetValue("searchRequest", out var request);
                    applicability.Attributes.TryGetValue("collisionSearchRequest", out var collisionRequest);
                    applicability.Attributes.TryGetValue("searchSetReference", out var searchSetReference);
                    // Targets without a `searchRequest` attribute are dropped, so a relation can
                    // load as nothing.
                    if (request != null)
                        applicabilitiesRes.Add(_modelCheckerService.CreateModelCheckSearchSet(
                            applicability.Id,
                            applicability.ParentId,
                            applicability.DisplayName,
                            request.ToString(),
                            collisionRequest?.ToString(),
                            searchSetReference?.ToString(),
                            this,
                            cardinality,
                            false));

                }

                foreach (var applicabilityRel in requirementRelations)
                {
                    var applicability = await _repository.GetObjectAsync(applicabilityRel.TargetId, _dispatcher);
                    // Same name parsing as in the applicability loop; the loop variables are
                    // reused names, but these are requirement relations.
                    var split = applicabilityRel.Name.Split(':');
                    var cardinality = BimCardinality.Expected;
                    if (split.Count() == 2)
                    {
                        Enum.TryParse(split[1], out cardinality);
                    }

                    applicability.Attributes.TryGetValue("searchRequest", out var request);
                    applicability.Attributes.TryGetValue("collisionSearchRequest", out var collisionRequest);
                    applicability.Attributes.TryGetValue("searchSetReference", out var searchSetReference);
                    if (request != null)
                    {
                        requirementsRes.Add(_modelCheckerService.CreateModelCheckSearchSet(applicability.Id, applicability.ParentId,
                            applicability.DisplayName, request.ToString(), collisionRequest?.ToString(), searchSetReference?.ToString(), this, cardinality, false));
                    }
                }
                // Both lists are attached after every relation has been resolved, and only then is
                // the schema added to its parent.
                check.FillRequirenments(applicabilitiesRes, requirementsRes);
                parent.AddItem(check);
            }
        }

        /// <summary>
        /// Runs only when `CanExecuteCheckRule` holds, so `SelectedCheckRule` is not null. Items
        /// not marked imported are opened by id in the search-set tab. Imported items are previewed
        /// from their own request, selection and reference data.
        /// </summary>
        private void NavigateToCheckRule()
        {
            if (!SelectedCheckRule.IsImported)
                _searchService.NavigateToSearchItem(SelectedCheckRule.Id, true);
            else
                _searchService.PreviewSearchSet(SelectedCheckRule.SearchRequest, SelectedCheckRule.SelectionRequests, SelectedCheckRule.SearchSetReferences);
        }

        /// <summary>
        /// Same branching as `NavigateToCheckRule`, applied to the selected applicability item.
        /// </summary>
        private void NavigateToApplicability()
        {
            if (!SelectedApplicability.IsImported)
                _searchService.NavigateToSearchItem(SelectedApplicability.Id, true);
            else
                _searchService.PreviewSearchSet(SelectedApplicability.SearchRequest, SelectedApplicability.SelectionRequests, SelectedApplicability.SearchSetReferences);
        }

        /// <summary>
        /// Removes every row flagged `IsSelectedVM`, which can be more than
        /// `SelectedApplicability`. The `ToList` snapshot lets the loop remove from the collection
        /// it is filtering. Nothing is sent to the journals modifier here.
        /// </summary>
        private void DeleteApplicability()
        {
            if (SelectedItem is BimModelCheckerAnalyticSchema check)
            {
                foreach (var schema in check.Applicability.Where(x => x.IsSelectedVM).ToList())
                {
                    check.Applicability.Remove(schema);
                }
                SelectedApplicability = null;
                check.InvalidateBindings();
            }
        }

        /// <summary>
        /// Mirrors `DeleteApplicability` for the requirement list.
        /// </summary>
        private void DeleteCheckRule()
        {
            if (SelectedItem is BimModelCheckerAnalyticSchema check)
            {
                foreach (var schema in check.Requirements.Where(x => x.IsSelectedVM).ToList())
                {
                    check.Requirements.Remove(schema);
                }
                SelectedCheckRule = null;
                check.InvalidateBindings();
            }
        }

        /// <summary>
        /// The new schema's position depends on the selection: with a schema selected it becomes
        /// that schema's sibling, with a folder selected it goes inside the folder, and with
        /// nothing selected it goes under the root.
        /// </summary>
        private void CreateAnalyticSchema()
        {
            BimModelCheckerTreeItemBase parentItem = null;
            if (SelectedItem is BimModelCheckerAnalyticSchema)
            {
                parentItem = SelectedItem.Parent as BimModelCheckerTreeItemBase;
            }
            else if (SelectedItem is BimModelCheckerAnalyticSchemaFolder)
            {
                parentItem = SelectedItem;
            }
            else if (SelectedItem == null)
            {
                parentItem = RootNodeViewModel;
            }
            // A new id, empty description, -1 bounds and the `true` flag mark an unsaved schema,
            // which `DeleteAnalyticSchemaItem` treats via `IsNew`.
            var check = _modelCheckerService.CreateAnalyticSchema(Guid.NewGuid(), parentItem.Id, Resources.NewAnalyticSchemaTitle, string.Empty, -1, -1, true);
            parentItem.AddItem(check);
            InvalidateCommands();
        }

        /// <summary>
        /// Unlike `CreateAnalyticSchema`, any selected item becomes the parent, including a schema.
        /// </summary>
        private void CreateAnalyticSchemaFolder()
        {
            BimModelCheckerTreeItemBase parentItem;
            if (SelectedItem == null)
            {
                parentItem = RootNodeViewModel;
            }
            else
            {
                parentItem = SelectedItem;
            }

            var folder = _modelCheckerService.CreateAnalyticSchemaFolder(Guid.NewGuid(), parentItem.Id, Resources.NewAnalyticSchemaFolderTitle, true);
            parentItem.AddItem(folder);
            InvalidateCommands();
        }

        /// <summary>
        /// Lets the user pick search sets or search-set folders through the parent and appends them
        /// to the selected schema's applicability list. Folders are expanded breadth-first through
        /// the repository. Ids already in the list are skipped, and picked objects without a
        /// `searchRequest` attribute are ignored.
        /// </summary>
        private async void OpenApplicability()
        {
            if (SelectedItem == null)
                return;
            var selectedItem = SelectedItem;
            if (!(selectedItem is BimModelCheckerAnalyticSchema check))
                return;
            // A null result means the picker produced nothing, and the method exits without
            // changes.
            var searchSetIds = _modelCheckerParent.OpenSearchSet();

            if (searchSetIds == null)
            {
                return;
            }

            var objectsToProcess = new Queue<IDataObject>();
            // Built once, before anything is added, from the ids that were already in the list.
            var existing = new HashSet<Guid>(check.Applicability.Select(x => x.Id));
            foreach (var id in searchSetIds)
            {
                if (id == null)
                    continue;
                if (existing.Contains(id.Id))
                    continue;
                if (id.Type.Id == _journalsModifier.TypeProvider.GetSearchSetType().Id)
                {
                    if(id.Attributes.TryGetValue("searchRequest", out var request))
                    {
                        id.Attributes.TryGetValue("collisionSearchRequest", out var collisionRequest);
                        id.Attributes.TryGetValue("searchSetReference", out var searchSetReference);
                        var newItem = _modelCheckerService.CreateModelCheckSearchSet(
                            id.Id, id.ParentId,
                            id.DisplayName,
                            request.ToString(),
                            collisionRequest?.ToString(),
                            searchSetReference?.ToString(),
                            this);

                        check.Applicability.Add(newItem);
                    }
                }
                else
                {
                    // Anything that is not a search set is queued regardless of type; the loop
                    // below expands only folders and drops other types.
                    objectsToProcess.Enqueue(id);
                }
            }

            while (objectsToProcess.Any())
            {
                var idForOpen = objectsToProcess.Dequeue();
                if (idForOpen == null)
                    continue;
                if (existing.Contains(idForOpen.Id))
                    continue;
                if (idForOpen.Type.Id == _journalsModifier.TypeProvider.GetSearchSetType().Id)
                {
                    if (idForOpen.Attributes.TryGetValue("searchRequest", out var request))
                    {
                        idForOpen.Attributes.TryGetValue("collisionSearchRequest", out var collisionRequest);
                        idForOpen.Attributes.TryGetValue("searchSetReference", out var searchSetReference);
                        var newItem = _modelCheckerService.CreateModelCheckSearchSet(
                            idForOpen.Id,
                            idForOpen.ParentId, 
                            idForOpen.DisplayName, 
                            request.ToString(), 
                            collisionRequest?.ToString(), 
                            searchSetReference?.ToString(), 
                            this);
                        check.Applicability.Add(newItem);
                    }
                }
                else if (idForOpen.Type.Id == _journalsModifier.TypeProvider.GetSearchSetTFolderType().Id)
                {
                    // Each folder's children are fetched in one call and queued, so nested folders
                    // are walked level by level.
                    var idChildren = await _repository.GetObjectsAsync(idForOpen.Children.ToArray(), _dispatcher);
                    foreach (var child in idChildren)
                    {
                        objectsToProcess.Enqueue(child);
                    }   
                }
            }
            // Refreshes the schema's bindings once, after all additions.
            check.InvalidateBindings();
        }

        /// <summary>
        /// Same flow as `OpenApplicability`, but it fills the selected schema's requirement list.
        /// </summary>
        private async void OpenCheckRule()
        {
            if (SelectedItem == null)
                return;
            var selectedItem = SelectedItem;
            if (!(selectedItem is BimModelCheckerAnalyticSchema check))
                return;
            var searchSetIds = _modelCheckerParent.OpenSearchSet();

            if (searchSetIds == null)
            {
                return;
            }

            var objectsToProcess = new Queue<IDataObject>();
            var existing = new HashSet<Guid>(check.Requirements.Select(x => x.Id));
            foreach (var id in searchSetIds)
            {
                if (id == null)
                    continue;
                if (existing.Contains(id.Id))
                    continue;
                if (id.Type.Id == _journalsModifier.TypeProvider.GetSearchSetType().Id)
                {
                    if (id.Attributes.TryGetValue("searchRequest", out var request))
                    {
                        id.Attributes.TryGetValue("collisionSearchRequest", out var collisionRequest);
                        id.Attributes.TryGetValue("searchSetReference", out var searchSetReference);
                        var newItem = _modelCheckerService.CreateModelCheckSearchSet(
                            id.Id,
                            id.ParentId,
                            id.DisplayName,
                            request.ToString(),
                            collisionRequest?.ToString(),
                            searchSetReference?.ToString(),
                            this);

                        check.Requirements.Add(newItem);
                    }
                }
                else
                {
                    objectsToProcess.Enqueue(id);
                }
            }
            
            while (objectsToProcess.Any())
            {
                var idForOpen = objectsToProcess.Dequeue();
                if (idForOpen == null)
                    continue;
                if (existing.Contains(idForOpen.Id))
                    continue;
                if (idForOpen.Type.Id == _journalsModifier.TypeProvider.GetSearchSetType().Id)
                {
                    if (idForOpen.Attributes.TryGetValue("searchRequest", out var request))
                    {
                        idForOpen.Attributes.TryGetValue("collisionSearchRequest", out var collisionRequest);
                        idForOpen.Attributes.TryGetValue("searchSetReference", out var searchSetReference);
                        var newItem = _modelCheckerService.CreateModelCheckSearchSet(
                            idForOpen.Id, 
                            idForOpen.ParentId, 
                            idForOpen.DisplayName,
                            request.ToString(),
                            collisionRequest?.ToString(),
                            searchSetReference?.ToString(),
                            this);
                        check.Requirements.Add(newItem);
                    }
                }
                else if (idForOpen.Type.Id == _journalsModifier.TypeProvider.GetSearchSetTFolderType().Id)
                {
                    var idChildren = await _repository.GetObjectsAsync(idForOpen.Children.ToArray(), _dispatcher);
                    foreach (var child in idChildren)
                    {
                        objectsToProcess.Enqueue(child);
                    }
                }
            }
            check.InvalidateBindings();
        }

        /// <summary>
        /// Removes each multi-selected item from its parent in the tree. Items that exist in the
        /// repository are also queued for deletion in the modifier right away; items created in
        /// this session are only dropped from memory.
        /// </summary>
        private void DeleteAnalyticSchemaItem()
        {
            if (!_selectedSchemaItems.Any())
                return;
            foreach (var item in _selectedSchemaItems.ToList())
            {
                item.DeleteFromParent();
                if(!item.IsNew)
                    _journalsModifier.DeleteItem(item.Id);
            }
            _selectedSchemaItems.Clear();
            SelectedItem = null;
            // Flags `Cancel` to reload from `_source`, since these removals are not undone in
            // memory.
            _treeChanged = true;
        }

        /// <summary>
        /// Enables delete whenever any item is selected; the body then works on
        /// `_selectedSchemaItems` and does nothing if that list is empty.
        /// </summary>
        private bool CanExecuteAnalyticSchema()
        {
            return SelectedItem != null;
        }

        /// <summary>
        /// Preview needs exactly one flagged requirement row. For example, with two rows flagged
        /// the count is 2 and the command stays disabled.
        /// </summary>
        private bool CanExecuteCheckRule()
        {
            return SelectedCheckRule != null && SelectedItem is BimModelCheckerAnalyticSchema check && check.Requirements.Count(x => x.IsSelectedVM) == 1;
        }

        /// <summary>
        /// Deletion is enabled as soon as at least one requirement row is flagged.
        /// </summary>
        private bool CanDeleteCheckRule()
        {
            return SelectedItem is BimModelCheckerAnalyticSchema check && check.Requirements.Any(x => x.IsSelectedVM);
        }

        /// <summary>
        /// Same single-row rule as `CanExecuteCheckRule`, applied to the applicability list.
        /// </summary>
        private bool CanExecuteApplicability()
        {
            return SelectedApplicability != null && SelectedItem is BimModelCheckerAnalyticSchema check &&
                   check.Applicability.Count(x => x.IsSelectedVM) == 1;
        }

        private bool CanDeleteApplicability()
        {
            return SelectedItem is BimModelCheckerAnalyticSchema check && check.Applicability.Any(x => x.IsSelectedVM);
        }

        /// <summary>
        /// Imports an .ids file: the file is chosen, validated against the schema, loaded with the
        /// Xbim IDS reader, parsed into a folder of schemas, and added under the root. Nothing is
        /// written to the repository until `Save`.
        /// </summary>
        private void OpenIds()
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".ids";
            openFileDialog.Filter = "Text documents (.ids)|*.ids";
            if (openFileDialog.ShowDialog() != true) return;
           
            // An invalid file is reported with the validator's errors and never reaches
            // `Xids.Load`.
            if(!IdsSchemaValidator.IsValidIDSFile(openFileDialog.FileName, out var errors))
            {
                _dialogService.ShowInfo(string.Format(Resources.IdsValidationText, errors), Resources.IdsValidationHeader);
                return;
            }

            Xids xids = Xids.Load(new FileInfo(openFileDialog.FileName), null);
            // Falls back to the file name when the project has no name; for example, "walls.ids"
            // gives "walls".
            string searchSetName = xids.Project.Name ?? Path.GetFileNameWithoutExtension(openFileDialog.FileName);


            if (_idsImportState == null)
                _idsImportState = new IdsImportState();
            // Passed by `ref` so the parser can update or replace the shared import state that
            // `Save` later writes.
            var folder = BimIdsParserWrapper.Parse(xids, searchSetName, _rootSearchFolder.Id, RootNodeViewModel.Id, _modelCheckerService, this, ref _idsImportState);
            RootNodeViewModel.AddItem(folder);
            NotifyOfPropertyChange(nameof(RootNodeViewModel));
            InvalidateCommands();
        }

        /// <summary>
        /// `Save` only queues changes in the modifier; `Apply` commits them, and then the view
        /// closes.
        /// </summary>
        private void SaveAll()
        {
            Save(_journalsModifier);
            _isNew = false;
            _journalsModifier.Apply();
            CloseView(true);
        }

        /// <summary>
        /// Rolls back all unsaved edits before closing the view.
        /// </summary>
        private void Close()
        {
            Cancel();
            _isNew = false;
            CloseView(true);
        }

        /// <summary>
        /// The version call serves as a reachability probe for the server in `PingServerIsOnline`.
        /// </summary>
        private Task<string> GetServerVersionAsync()
        {
            var proxy = _repository.GetServerCommandProxy<IBimOperationsManager>(Constants.BimServerName);
            return proxy.GetVersion();
        }

        /// <summary>
        /// Gives the server three seconds to answer. On failure it writes the message to `Error`
        /// and sets `State` to Failed; on success it clears `Error` but leaves `State` unchanged.
        /// </summary>
        public async Task<bool> PingServerIsOnline()
        {
            try
            {
                await GetServerVersionAsync().WithTimeout(TimeSpan.FromSeconds(3));
                Error = null;
                return true;
            }
            catch (Exception exception)
            {
                Error = string.Format(Resources.ComponentRequestException, Resources.BimServerComponentName,
                    exception.Message);
                State = Welletec.Pilot.BimConverters.Core.ServerOperations.ServerOperationStatus.Failed;
            }

            return false;
        }


        /// <summary>
        /// Clears the previous counts and error, stops if the server is offline, shows the running
        /// status, and starts the check. The new operation id is not returned here; it arrives
        /// later through `Update` from the `issuesDetectionOperationId` attribute.
        /// </summary>
        public async void RunJournal()
        {
            _operationId = Guid.Empty;
            Failed = null;
            Successes = null;
            Error = null;
            if (!await PingServerIsOnline())
                return;

            // The parent switches this journal's button to cancel before the check starts.
            _modelCheckerParent.SetCancelButton(Id.Value);

            CurrentStatus = Resources.BimModelCheckerRunning;
            State = ServerOperationStatus.Queued;

            IsInProgress = true;

            await _modelCheckerService.CheckModelAsync(Id.Value);
        }

        /// <summary>
        /// After a successful ping, the status falls back to the last update time, or to the
        /// canceled text when no source is known, before the server is asked to cancel the
        /// operation.
        /// </summary>
        public async void CancelJournalValidation()
        {
            try
            {
                Error = null;
                if (await PingServerIsOnline())
                {
                    if (_source != null)
                        SetUpdated(_source);
                    else
                        CurrentStatus = Resources.ServerOperationStatusCanceled;
                    IsInProgress = false;
                    
                    await _repository.CancelTaskAsync(_operationId);
                }
            }
            catch (Exception exception)
            {
                Error = string.Format(Resources.ComponentRequestException, Resources.BimServerComponentName,
                    exception.Message);
            }
            finally
            {
                // Runs even when the server is offline or the cancel call throws, so the run
                // button always comes back.
                _modelCheckerParent.SetRunButton(Id.Value);
            }
        }

        /// <summary>
        /// Entry point for fresh journal data. The operation id is read first because
        /// `InvalidateState` branches on it. A missing attribute keeps the previous id, and an
        /// unparsable one resets it to `Guid.Empty` through `Guid.TryParse`.
        /// </summary>
        public override bool Update(IDataObject source)
        {
            
            _source = source;
            if (_source.Attributes.TryGetValue("issuesDetectionOperationId", out var operationId))
                Guid.TryParse(operationId.ToString(), out _operationId);
            ReadAttributes(_source);
            InvalidateState(_source);
            InvalidateCommands();
            return base.Update(source);
        }

        public ServerOperationStatus? State
        {
            get
            {
                return _state;
            }
            set
            {
                // Also notifies `IsInProgress`, even though that property reads its own field and
                // does not change here.
                if (_state == value) return;
                _state = value;
                NotifyOfPropertyChange(nameof(State));
                NotifyOfPropertyChange(nameof(IsInProgress));
            }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        public string CurrentStatus
        {
            get { return _currentStatus; }
            set
            {
                _currentStatus = value;
                NotifyOfPropertyChange(nameof(CurrentStatus));
            }
        }

        /// <summary>
        /// Turns the stored process state into UI state. With a known operation id, the server is
        /// queried first and its result is ignored; a failed query only records the error and
        /// stops. Queued-for-restart and active states keep the cancel button, while any other
        /// state counts as finished. Without an operation id, only finished states are handled.
        /// </summary>
        private async void InvalidateState(IDataObject journal)
        {
            // A missing attribute gives 0, which is cast straight to the enum.
            var state = journal.Attributes.TryGetValue("issuesDetectionProcessState", out var storedState) ? Convert.ToInt32(storedState) : 0;
            State = (ServerOperationStatus)state;
            if (_operationId != Guid.Empty)
            {
               try
               { 
                    await _modelCheckerService.GetServerOperationAsync(_operationId);
               }
               catch (Exception exception)
               {
                    Error = string.Format(Resources.ComponentRequestException, Resources.BimServerComponentName,
                        exception.Message);
                    IsInProgress = false;
                    return;
               }
               // Checked before `IsProgressState` because QueuedForRestart is not in that method's
               // list.
               if (IsQueued(State))
               {
                    CurrentStatus = Resources.ServerOperationStatusQueued;
                    _modelCheckerParent.SetCancelButton(journal.Id);
               }
               else if (IsProgressState(State))
               {
                    _modelCheckerParent.SetCancelButton(journal.Id);
                    SetProgress(journal);
               }
               else
               {
                    IsInProgress = false;
                    if (State != ServerOperationStatus.Failed)
                        SetUpdated(journal);
                    _modelCheckerParent.SetLoaded(this);
                    _modelCheckerParent.SetRunButton(journal.Id);
               }

               if (State == ServerOperationStatus.Failed)
               {
                    SetError(journal);
               }
           }
            else if (!IsProgressState(State))
            {
                IsInProgress = false;
                if (State == ServerOperationStatus.Failed)
                {
                    SetError(journal);
                }
                else
                {
                    SetUpdated(journal);
                }
                _modelCheckerParent.SetLoaded(this);
                _modelCheckerParent.SetRunButton(journal.Id);
            }
        }

        /// <summary>
        /// `Error` can end up null when no last-error attribute exists, while the status still
        /// shows the error text.
        /// </summary>
        private void SetError(IDataObject journal)
        {
            Error = FormatError(journal);
            CurrentStatus = Resources.DetectionStateError;
        }

        /// <summary>
        /// `Convert.ToDateTime` accepts a stored `DateTime` or a parseable string, and the status
        /// shows it using the current culture's format.
        /// </summary>
        private void SetUpdated(IDataObject journal)
        {
            if (journal.Attributes.TryGetValue("updated", out var date))
            {
                var dateTime = Convert.ToDateTime(date);
                CurrentStatus = dateTime.ToString();
                _date = dateTime;
                NotifyOfPropertyChange(nameof(Date));
            }
        }

        /// <summary>
        /// Expects an `int[]` of exactly four entries: entries 0 and 1 give the percentage, entry 2
        /// is the success count and entry 3 the failure count. A missing attribute or any other
        /// length changes nothing, while a stored value of another type makes the cast throw.
        /// </summary>
        private void SetProgress(IDataObject journal)
        {
            int[] progress =  journal.Attributes.TryGetValue("issuesDetectionProcessProgress", out var objects) ? (int[]) objects : null;
            if (progress != null && progress.Length == 4)
            {
                var s = progress[0];
                var d = progress[1];
                var success = progress[2];
                var fails = progress[3];
                // For example, `s` = 8 and `d` = 3 give 37.5, which `Convert.ToInt32` rounds to
                // 38. The zero check on `s` matters because 0/0 gives NaN and `Convert.ToInt32`
                // would throw on it.
                var value = s == 0 ? 0 : Convert.ToInt32((((double) d / (double) s)) * 100);
                // The percentage is shown only while a run is active; the counts below are updated
                // either way.
                if (IsInProgress)
                {
                    CurrentStatus = $"{Resources.BimModelCheckerRunning}{value}%";
                }

                if (success == 0)
                {
                    Successes = null;
                }
                else 
                {
                    Successes = success;
                }

                if (fails == 0)
                {
                    Failed = null;
                }
                else
                {
                    Failed = fails;
                }
            }
        }

        /// <summary>
        /// These states count as an active run; Canceled, Failed, QueuedForRestart and any other
        /// value do not.
        /// </summary>
        public static bool IsProgressState(ServerOperationStatus? state)
        {
            return state == ServerOperationStatus.Queued || state == ServerOperationStatus.Running ||
                   state == ServerOperationStatus.Paused || state == ServerOperationStatus.Completing ||
                   state == ServerOperationStatus.Canceling;
        }

        public static bool IsCanceled(ServerOperationStatus? state)
        {
            return state == ServerOperationStatus.Canceled;
        }

        /// <summary>
        /// Matches only QueuedForRestart; plain Queued is handled by `IsProgressState`.
        /// </summary>
        public static bool IsQueued(ServerOperationStatus? state)
        {
            return state == ServerOperationStatus.QueuedForRestart;
        }

        /// <summary>
        /// A missing attribute gives null. A stored null still yields a string, because it becomes
        /// just the newline prefix that puts the message on its own line.
        /// </summary>
        private string FormatError(IDataObject journal)
        {
            string lastError = journal.Attributes.TryGetValue("issuesDetectionProcessLastError", out var storedError) ? Environment.NewLine + storedError?.ToString() : null;
            if (lastError == null)
                return null;
            // An error mentioning "SolidInitializeException" is replaced by a resource message,
            // which also drops the newline prefix.
            if (lastError.Contains("SolidInitializeException"))
            {
                lastError = Resources.SolidDisabledToRunTest;
            }
            return string.Format(Resources.CollisionsDetectorProcessErrorFormatString, lastError);
        }

        /// <summary>
        /// Re-evaluates every command, including those without a predicate, and then asks the
        /// parent to refresh. It must not run before `CreateCommands`, because it dereferences
        /// every command field.
        /// </summary>
        public void InvalidateCommands()
        {
            _saveCommand.RaiseCanExecuteChanged();
            _cancelCommand.RaiseCanExecuteChanged();

            _openIdsCommand.RaiseCanExecuteChanged();
            _createAnalyticSchemaCommand.RaiseCanExecuteChanged();
            _createAnalyticSchemaFolderCommand.RaiseCanExecuteChanged();
            _deleteAnalyticSchemaItemCommand.RaiseCanExecuteChanged();

            _navigateToApplicabilityCommand.RaiseCanExecuteChanged();
            _deleteApplicabilityCommand.RaiseCanExecuteChanged();
            _openApplicabilityCommand.RaiseCanExecuteChanged();

            _openCheckRuleCommand.RaiseCanExecuteChanged();
            _deleteCheckRuleItemCommand.RaiseCanExecuteChanged();
            _navigateToCheckRuleCommand.RaiseCanExecuteChanged();
            _modelCheckerParent.Invalidate();
        }

        /// <summary>
        /// Commands created without a predicate are always enabled, so the open commands check the
        /// selection inside their own bodies.
        /// </summary>
        private void CreateCommands()
        {
            _saveCommand = new DelegateCommand(SaveAll);
            _cancelCommand = new DelegateCommand(Close);
            _fallIntoJournalCommand = new DelegateCommand<BimModelCheckerJournal>(FallInto);
            _openIdsCommand = new DelegateCommand(OpenIds);
            
            _createAnalyticSchemaCommand = new DelegateCommand(CreateAnalyticSchema);
            _createAnalyticSchemaFolderCommand = new DelegateCommand(CreateAnalyticSchemaFolder);
            // Delete is gated by `CanExecuteAnalyticSchema`, which only requires some selected
            // item.
            _deleteAnalyticSchemaItemCommand = new DelegateCommand(DeleteAnalyticSchemaItem, CanExecuteAnalyticSchema);

            _navigateToApplicabilityCommand = new DelegateCommand(NavigateToApplicability, CanExecuteApplicability);
            _deleteApplicabilityCommand = new DelegateCommand(DeleteApplicability, CanDeleteApplicability);
            _openApplicabilityCommand = new DelegateCommand(OpenApplicability);

            _openCheckRuleCommand = new DelegateCommand(OpenCheckRule);
            _deleteCheckRuleItemCommand = new DelegateCommand(DeleteCheckRule, CanDeleteCheckRule);
            _navigateToCheckRuleCommand = new DelegateCommand(NavigateToCheckRule, CanExecuteCheckRule);
        }

        /// <summary>
        /// Forwards the journal given as the command parameter to the parent.
        /// </summary>
        private void FallInto(BimModelCheckerJournal journal)
        {
            _modelCheckerParent.FallIntoJournal(journal);
        }

        /// <summary>
        /// Buttons appear in the order they are added. Each one hides its caption and shows the
        /// header only as its tooltip/label text.
        /// </summary>
        private void InitToolbar()
        {
            ToolbarItems.Clear();
            var builder = new ToolbarBuilder(ToolbarItems);
            _createAnalyticSchemaFolderButton = (ToolbarButtonItem)builder.AddButtonItem("tbiCreateSearchFolder");
            _createAnalyticSchemaFolderButton
                .WithIcon(Welletec.Pilot.BimViewer.Controls.Themes.Icons.Instance.FolderIcon)
                .WithHeader(Resources.NewAnalyticSchemaFolderTitle)
                .WithCommand(_createAnalyticSchemaFolderCommand)
                .WithShowCaption(false);

            _createAnalyticSchemaButton = (ToolbarButtonItem)builder.AddButtonItem("tbiCreateSearchSet");
            _createAnalyticSchemaButton
                .WithIcon(Welletec.Pilot.BimViewer.Controls.Themes.Icons.Instance.AnalyticScheme)
                .WithHeader(Resources.NewAnalyticSchemaTitle)
                .WithCommand(_createAnalyticSchemaCommand)
                .WithShowCaption(false);

            _deleteToolbarButtonItem = (ToolbarButtonItem)builder.AddButtonItem("tbiDeleteSearch");
            _deleteToolbarButtonItem.WithHeader(Resources.DeleteString)
                .WithIcon(Welletec.Pilot.Theme.Icons.Instance.RecycleBinIcon)
                .WithCommand(_deleteAnalyticSchemaItemCommand)
                .WithShowCaption(false);

            builder.AddSeparator();
            _importIdsButton = (ToolbarButtonItem)builder.AddButtonItem("tbiIdsButton");
            _importIdsButton.WithHeader(Resources.ImportIdsTitle)
                .WithIcon(Welletec.Pilot.BimViewer.Controls.Themes.Icons.Instance.AnalyticScheme_Import)
                .WithCommand(_openIdsCommand)
                .WithShowCaption(false);
        }

        private void InitCheckRulesToolbar()
        {
            CheckRulesToolbarItems.Clear();
            var builder = new ToolbarBuilder(CheckRulesToolbarItems);
            // The add button reuses the key "tbiCreateSearchFolder" from the main toolbar; the
            // keys live in separate collections.
            _openCheckRule = (ToolbarButtonItem)builder.AddButtonItem("tbiCreateSearchFolder");
            _openCheckRule.WithHeader(Resources.AddSearchSetTitle)
                .WithIcon(Welletec.Pilot.Theme.Icons.Instance.PlusIcon)
                .WithShowCaption(false)
                .WithCommand(_openCheckRuleCommand);

            _deleteCheckRule = (ToolbarButtonItem)builder.AddButtonItem("tbiDeleteSearchSetLinkR");
            _deleteCheckRule.WithHeader(Resources.RemoveSearchSetsTitle)
                .WithIcon(Welletec.Pilot.Theme.Icons.Instance.MinusIcon)
                .WithShowCaption(false)
                .WithCommand(_deleteCheckRuleItemCommand);

            builder.AddSeparator();

            _navigateToCheckRule = (ToolbarButtonItem)builder.AddButtonItem("tbiPreview");
            _navigateToCheckRule.WithHeader(Resources.PreviewSearchSetTitle)
                .WithIcon(Welletec.Pilot.BimViewer.Controls.Themes.Icons.Instance.RunSearchSetIcon)
                .WithShowCaption(false)
                .WithCommand(_navigateToCheckRuleCommand); 
        }

        private void InitApplicabilityToolbar()
        {
            ApplicabilityToolbarItems.Clear();
            var builder = new ToolbarBuilder(ApplicabilityToolbarItems);
            // Same layout as the check-rule toolbar; the key "tbiDeleteSearchSetLinkA" tells its
            // delete button apart from the one keyed "tbiDeleteSearchSetLinkR".
            _openApplicabilitySearchSet = (ToolbarButtonItem)builder.AddButtonItem("tbiCreateSearchFolder");
            _openApplicabilitySearchSet.WithHeader(Resources.AddSearchSetTitle)
                .WithIcon(Welletec.Pilot.Theme.Icons.Instance.PlusIcon)
                .WithShowCaption(false)
                .WithCommand(_openApplicabilityCommand);

            _deleteApplicability = (ToolbarButtonItem)builder.AddButtonItem("tbiDeleteSearchSetLinkA");
            _deleteApplicability.WithHeader(Resources.RemoveSearchSetsTitle)
                .WithIcon(Welletec.Pilot.Theme.Icons.Instance.MinusIcon)
                .WithShowCaption(false)
                .WithCommand(_deleteApplicabilityCommand);

            builder.AddSeparator();

            _navigateToApplicability = (ToolbarButtonItem)builder.AddButtonItem("tbiPreview");
            _navigateToApplicability.WithHeader(Resources.PreviewSearchSetTitle)
                .WithIcon(Welletec.Pilot.BimViewer.Controls.Themes.Icons.Instance.RunSearchSetIcon)
                .WithCommand(_navigateToApplicabilityCommand)
                .WithShowCaption(false);
        }

        /// <summary>
        /// Returns a null reference, not a completed task, when no source is known or the source
        /// has no files, so callers must check for null before awaiting. Otherwise the service call
        /// runs on the thread pool.
        /// </summary>
        public Task<BimModelCheckResults> GetCheckResults()
        {
            if (_source == null)
                return null;
            if (_source.Files.Count == 0)
                return null;
            return Task.Run(() =>
            {
                return _modelCheckerService.GetCheckResults(_source);
            });
        }

        /// <summary>
        /// Writes the pending IDS import structure first, then creates or edits the journal, then
        /// the whole tree. It does not call `Apply`; `SaveAll` commits afterwards.
        /// </summary>
        public void Save(IBimJournalsModifier modifier)
        {
            if(_idsImportState != null)
                modifier.CreateSearchSetFolderStructure(_idsImportState);
            if(_isNew)
                modifier.CreateJournal(Id.Value, _parentId, AutoRun, Name);
            else
                modifier.EditJournal(Id.Value, Name, AutoRun, _currentState);
            RootNodeViewModel.Save(modifier);
            // The new snapshot lets a later `Cancel` restore exactly what was just saved.
            _currentState = new BimModelCheckerJournalState
            {
                Name = Name,
                AutoRunFlag = AutoRun
            };
            // Cleared so a later `Save` does not write the same imported structure again.
            _idsImportState = null;
        }

        /// <summary>
        /// Undoes in-memory tree edits, restores the name and auto-run flag from the snapshot if
        /// there is one, and discards the modifier's pending changes. After deletions it reloads
        /// the tree from `_source`, without waiting because `LoadFrom` is async void.
        /// </summary>
        public void Cancel()
        {
            RootNodeViewModel.Cancel();
            if (_currentState != null)
            {
                Name = _currentState.Name;
                AutoRun = _currentState.AutoRunFlag;
            }
            _journalsModifier.Cancel();
            
            if(_treeChanged && _source != null)
                LoadFrom(_source);
        }

        /// <summary>
        /// Cancels the token source before releasing it; nothing else is released here.
        /// </summary>
        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }
    }
}
