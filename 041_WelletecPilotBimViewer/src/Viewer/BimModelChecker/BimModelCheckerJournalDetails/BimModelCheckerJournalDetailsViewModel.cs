/*
 * Backs the details pane for one model-check journal. It loads the journal's check results and
 * turns them into a tree under RootItemDetails made of analytic-schema folders, search-set folders
 * and failed element items. FillData awaits the results and then rebuilds the tree on the dialog
 * dispatcher, first reproducing the schema folder hierarchy with FillTreeRecursive so that results
 * can be placed under their folders by id. Selecting tree nodes sends the selected element ids to
 * the search-result listener, while closing, disposing or unselecting sends an empty set. The
 * toolbar offers edit and report commands from the checker source; run and stop act on the journal
 * and require edit rights.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using log4net;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;
using Welletec.Pilot.Theme.Controls;
using BimModelCheckerResult = Welletec.Pilot.BimUtils.BimModelCheckResult;
using Welletec.Pilot.BimViewer.Tools;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.BimModelCheckerJournalDetails
{
    public class BimModelCheckerJournalDetailsViewModel : PropertyChangedBase, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BimModelCheckerJournalDetailsViewModel));
        private readonly IType _searchSetType;
        private readonly IType _analyticSchemaType;
        private readonly IType _analyticSchemaFolderType;
        private string[] _filterWords;
        private readonly IObjectsRepository _repository;
        private readonly IModelCheckerSource _checkerSource;
        private readonly ISearchResultListener _searchResultListener;
        private readonly IBimModelCheckerService _bimModelCheckerService;
        private BimModelCheckerJournal _journal;
        private ToolbarButtonItem _editItem;
        private ToolbarMenuButtonItem _buildReportForJournalButton;
        private DelegateCommand _closeDetailsCommand;
        private DelegateCommand _runCommand;
        private DelegateCommand _stopCommand;
        private bool _showInfoPanel;
        private IDialogService _dialogService;
        private List<BimModelCheckerResultItem> _itemsList = new List<BimModelCheckerResultItem>();
        private string _filterString;
        /// <summary>
        /// Maps a leaf schema-folder id to its tree folder; FillTreeRecursive fills it and FillData
        /// reads it to place each schema result.
        /// </summary>
        private Dictionary<Guid, BimModelCheckerResultFolder> _treeList;
        private string _summary = string.Empty;
        private List<BimModelCheckerResultBase> _selectedResultItems = new List<BimModelCheckerResultBase>();
        private bool _showSuccessed;
        private bool _showFailed = true;
        private bool _isLoading;

        public ObservableCollection<IToolbarItem> ToolbarItems { get; } = new ObservableCollection<IToolbarItem>();

        public BimModelCheckerJournalDetailsViewModel(BimModelCheckerJournal journal,
            IObjectsRepository repository,
            IModelCheckerSource checkerSource,
            ISearchResultListener searchResultListener,
            IBimModelCheckerService bimModelCheckerService,
            IDialogService dialogService)
        {
            _repository = repository;
            _journal = journal;
            _checkerSource = checkerSource;
            _dialogService = dialogService;

            _searchResultListener = searchResultListener;
            _bimModelCheckerService = bimModelCheckerService;

            _treeList = new Dictionary<Guid, BimModelCheckerResultFolder>();

            // The three types are looked up once by name and passed to the folders built in
            // FillData, which take their icons from them.
            _searchSetType = _repository.GetType("bim_searchSet");
            _analyticSchemaType = _repository.GetType("bim_analyticSchema");
            _analyticSchemaFolderType = _repository.GetType("bim_analyticSchemaFolder");
            // A placeholder root with no type, which FillData replaces once results load.
            RootItemDetails = new BimModelCheckerResultFolder("root", null, false) { IsRoot = true, ShowChildren = true };
            BuildCommands();
            InitToolbar();
        }

        public string[] FilterWords => _filterWords;

        public string FilterString
        {
            get => _filterString;
            set
            {
                _filterString = value;
                // Splits on single spaces and drops the empty pieces that repeated spaces leave,
                // so "wall  door" gives ["wall", "door"]; a null string gives an empty array
                // rather than null.
                _filterWords = value?.Split(' ').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                if (_filterWords == null)
                    _filterWords = new string[0];
                NotifyOfPropertyChange(nameof(FilterWords));
                NotifyOfPropertyChange(nameof(FilterString));
            }
        }

        public string Summary
        {
            get { return _summary; }
            set
            {
                _summary = value;
                NotifyOfPropertyChange(nameof(Summary));
            }
        }

        public List<BimModelCheckerResultBase> SelectedResultItems
        {
            get { return _selectedResultItems; }
            set
            {
                _selectedResultItems = value;
                // Each assignment rebuilds the id set from scratch. An item contributes its own
                // node id; a rule or folder (folders derive from rules) contributes only the ids
                // of its direct item children, so nested folders add nothing. The HashSet drops
                // duplicate ids.
                var nodeIds = new HashSet<IfcNodeId>();
                foreach (var selectedBase in _selectedResultItems)
                {
                    if (selectedBase is BimModelCheckerResultItem item)
                    {
                        nodeIds.Add(item.TargetNodeId);
                    }
                    else if (selectedBase is BimModelCheckerResultRule results)
                    {
                        nodeIds.UnionWith(results.Children.OfType<BimModelCheckerResultItem>()
                            .Select(x => x.TargetNodeId));
                    }
                }

                // The listener receives the whole set on every change, including an empty set when
                // nothing is selected.
                _searchResultListener.OnSearchSetResult(nodeIds);
            }
        }

        /// <summary>
        /// The setter raises no notification; FillData relies on NotifyOfAllPropertiesChanged to
        /// publish a new root.
        /// </summary>
        public BimModelCheckerResultFolder RootItemDetails { get; protected set; }
        public ICommand CloseDetailsCommand => _closeDetailsCommand;

        public BimModelCheckerJournal JournalSource => _journal;

        public ICommand RunCommand => _runCommand;

        public ImageSource RunCommandIcon => Icons.Instance.RunAnalysis;

        public string RunCommandHeader => Properties.Resources.RunValidation;

        public ICommand StopCommand => _stopCommand;

        public ImageSource StopCommandIcon => Theme.Icons.Instance.StopIcon;

        public string StopCommandHeader => Properties.Resources.CancelValidation;

        public bool ShowSuccessed
        {
            get => _showSuccessed;
            set
            {
                _showSuccessed = value;
                NotifyOfPropertyChange(nameof(ShowSuccessed));
            }
        }

        public bool ShowFailed
        {
            get => _showFailed;
            set
            {
                _showFailed = value;
                NotifyOfPropertyChange(nameof(ShowFailed));
            }
        }

        public bool ShowInfoPanel
        {
            get => _showInfoPanel;
            set
            {
                _showInfoPanel = value;
                NotifyOfPropertyChange(nameof(ShowInfoPanel));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }

        public string InfoText { get; set; }

        public void Update(BimModelCheckerJournal journal)
        {
            _journal = journal;
            // FillData is started without being awaited; the continuation runs only if its task
            // faults, and it logs the error and clears the busy flag that would otherwise stay
            // set.
            FillData().ContinueWith(t =>
            {
                Logger.Error("Failed to load the check results", t.Exception);
                IsLoading = false;
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void BuildCommands()
        {
            _closeDetailsCommand = new DelegateCommand(CloseDetails);
            // Run and stop share one predicate: both need a journal and edit rights on that
            // journal from the checker service.
            _runCommand = new DelegateCommand(Run, CanRunCancelSelected);
            _stopCommand = new DelegateCommand(Stop, CanRunCancelSelected);
        }

        private void Run()
        {
            _journal.RunJournal();
        }

        private void Stop() => _journal.CancelJournalValidation();

        private bool CanRunCancelSelected()
        {
            if (_journal == null) return false;

            return _bimModelCheckerService.HasRightsToEditBimModelCheckerItem(_journal.Id.Value);
        }

        private void InitToolbar()
        {
            ToolbarItems.Clear();
            var builder = new ToolbarBuilder(ToolbarItems);
            builder.AddSeparator();
            _editItem = (ToolbarButtonItem)builder.AddButtonItem("tbiEditButton");
            _editItem.WithHeader(Properties.Resources.Edit)
                .WithIcon(Theme.Icons.Instance.EditIcon)
                .WithShowCaption(false)
                .WithCommand(_checkerSource.EditJournalCommand);

            builder.AddSeparator();

            // The report menu is created and wired only once; if it already exists, it is re-added
            // to the cleared collection instead of being rebuilt, so the SubmenuRequested handler
            // is not attached a second time.
            if (_buildReportForJournalButton == null)
            {
                _buildReportForJournalButton = (ToolbarMenuButtonItem)builder.AddMenuItem("tbiBuildReportForJorunal");
                _buildReportForJournalButton.WithHeader(Properties.Resources.CollisionsJournalBuildReport)
                    .WithIcon(Theme.Icons.Instance.ReportsIcon)
                    .WithShowCaption(false);
                // The submenu is rebuilt from the checker source's available reports each time it
                // is requested, and each entry passes its report id to the shared build-report
                // command.
                _buildReportForJournalButton.SubmenuRequested += (s, a) =>
                {
                    var availableReports = _checkerSource.GetAvailableReports();
                    foreach (var reportItem in availableReports)
                    {
                        a.Builder.AddButtonItem("tbiBuildReportForJournal" + reportItem.Name.GetXamlName())
                            .WithHeader(reportItem.Name)
                            .WithCommand(_checkerSource.BuildReportCommand)
                            .WithCommandParameter(reportItem.Id)
                            .WithIcon(ByteImageConverter.Convert(reportItem.Type.SvgIcon));
                    }
                };
            }
            else
            {
                ToolbarItems.Add(_buildReportForJournalButton);
            }
        }

        private void CloseDetails()
        {
            // After the pane closes, the listener is sent an empty set so that nothing stays
            // selected from this journal.
            _checkerSource.CloseDetails();
            UnselectAll();
        }

        public async Task FillData()
        {
            // IsLoading is set before the early exits, so every exit path has to clear it again.
            IsLoading = true;
            // A journal with no state, or a stopped one, has no results to load.
            if (_journal.State == null || _journal.State == ServerOperationStatus.Stopped)
            {
                IsLoading = false;
                return;
            }
            BimModelCheckResults res = await _journal.GetCheckResults();
            if (res == null)
            {
                IsLoading = false;
                return;
            }
            // The tree is rebuilt on the dialog dispatcher at background priority; the returned
            // task completes once this work is queued, not once the tree is built.
            _dialogService.Dispatcher.BeginInvoke(new Action(() =>
            {
                _itemsList = new List<BimModelCheckerResultItem>();
                // A new root replaces the old one instead of the old one being cleared, so
                // bindings see the new tree only after the final notification.
                RootItemDetails = new BimModelCheckerResultFolder("root", _analyticSchemaFolderType, false) { IsRoot = true, ShowChildren = true };
                
                _treeList.Clear();
                // The schema folder hierarchy must exist before results are placed, because each
                // result finds its folder through _treeList.
                FillTreeRecursive(res.AnalyticSchemaStructureNode.ToList(), RootItemDetails);

                HashSet<Guid> unloadedParts = _checkerSource.GetUnloadedParts();
                int unloadedPartsCount = 0;
                foreach (var schemaCheckResult in res.AnalyticSchemaResults)
                {
                    // A result whose folder id is not a known leaf folder goes straight under the
                    // root.
                    if (!_treeList.TryGetValue(schemaCheckResult.SchemaFolderId, out var parentFolder))
                    {
                        parentFolder = RootItemDetails;
                    } 
                    var resultFolder = new BimModelCheckerResultFolder(schemaCheckResult.AnalyticSchemaName, _analyticSchemaType, true)
                    {
                        ShowChildren = true
                    };
                    parentFolder.AddItem(resultFolder);
                    foreach (var schemaResults in schemaCheckResult.CheckResults)
                    {
                        var srcetFolder = new BimModelCheckerResultFolder(schemaResults.Key, _searchSetType, true);
                        int failed = 0;
                        int successes = 0;    // Количество успешных автоматических проверок внутри строки журнала
                        foreach (var result in schemaResults.Value)
                        {
                            // Only Status 1 counts as passed; those results are skipped, so only
                            // failures become items.
                            var status = result.Status == 1;

                            if (status)
                                continue;

                            // Failures on elements in unloaded model parts are not shown, but they
                            // are counted for the info panel.
                            if (unloadedParts.Contains(result.TargetNodeId.ModelPartId))
                            {
                                unloadedPartsCount++;
                                continue;
                            }

                            var item = new BimModelCheckerResultItem(result.TargetNodeId, result.TargetNodeName, result.TargetNodeType.ToString(), status);

                            srcetFolder.AddItem(item);
                            _itemsList.Add(item);

                            ++failed;
                        }

                        // Search sets with no shown failures are left out of the tree.
                        if (srcetFolder.Children.Any())
                        {
                            resultFolder.AddItem(srcetFolder); // аналитика
                        }

                        // The Failed setter forwards the difference to Parent when that is a
                        // result folder; for example, 3 failures move Failed from 0 to 3 and add 3
                        // up that chain.
                        srcetFolder.Failed += failed;
                        srcetFolder.Successes += successes;
                    }
                }

                // The text states how many failures were hidden in unloaded parts. InfoText raises
                // no notification of its own, so it is raised here, and the panel is hidden again
                // when a reload finds none.
                if (unloadedPartsCount > 0)
                {
                    InfoText = string.Format(Properties.Resources.UnloadedPartInfo, unloadedPartsCount);
                    NotifyOfPropertyChange(nameof(InfoText));
                    ShowInfoPanel = true;
                }
                else
                {
                    ShowInfoPanel = false;
                }

                // The summary counts every analytic schema in the results, including schemas
                // without failures.
                Summary = string.Format(Properties.Resources.AnalyticSchemasSummary, res.AnalyticSchemaResults.Count);
                IsLoading = false;
                
                // Publishes the new RootItemDetails and every other property in one pass.
                NotifyOfAllPropertiesChanged();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Mirrors the schema structure as folders. A node with children is recursed into, while a
        /// node without children is a leaf registered in _treeList by its id, where a repeated id
        /// keeps the later folder. Every node is added to its parent either way.
        /// </summary>
        private void FillTreeRecursive(List<AnalyticSchemaStructure> schemaStructures, BimModelCheckerResultFolder parent)
        {
            foreach (var schemaCheckResult in schemaStructures)
            {
                var currentFolder = new BimModelCheckerResultFolder(schemaCheckResult.Name, _analyticSchemaFolderType, true)
                {
                    ShowChildren = true
                };
                if (schemaCheckResult.Children.Any())
                {
                    parent.AddItem(currentFolder);
                    FillTreeRecursive(schemaCheckResult.Children, currentFolder);
                }
                else
                {
                    _treeList[schemaCheckResult.Id] = currentFolder;
                    parent.AddItem(currentFolder);
                }
            }
        }

        public void Dispose()
        {
            // Disposing sends the listener an empty selection.
            UnselectAll();
        }

        public void UnselectAll()
        {
            _searchResultListener.OnSearchSetResult(new HashSet<IfcNodeId>());
        }
    }
}
