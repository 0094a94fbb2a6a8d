using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.ModelViewer;
using Welletec.Pilot.Bim.SDK.Search;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Data.Services;
using Welletec.Pilot.BimViewer.SDK.Search;
using Welletec.Pilot.BimViewer.Viewer.BimStyles;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector;
using Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree;
using Welletec.Pilot.BimViewer.Viewer.RealView;
using Welletec.Pilot.BimViewer.Viewer.Remarks;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.BimViewer.Viewer.RenderView.Options;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.BimViewer.Viewer.Viewpoints;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.ViewModel.BimObjectVersions;
using Welletec.Pilot.SDK;
using IDataObject = Welletec.Pilot.SDK.IDataObject;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Viewer.MainView
{
    /// <summary>
    /// One viewer tab, by the client's tab page id: the coordination model it shows and its render
    /// view. It is the viewer's main view model (the render view and its popups report to it) and
    /// the viewer the add-ons are handed for its model.
    /// </summary>
    public partial class MainTabViewModel : PropertyChangedBase, ITab, IMainViewModel, IModelViewer, IRebuildOperationsListener, IDisposable,
        IRelationsUpdater, ITabViewModel, ISearchResultListener, IVersionLoader
    {
        private readonly IPilotServices _pilotServices;
        private readonly IModelListener _modelListener;
        private readonly IUpdateDataService _updateDataService;
        private readonly CoordinationModel _coordinationModel;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly RemarksController _remarksController;
        private readonly DispatchingNodesUpdater _nodesUpdater;
        private readonly DispatchingRemarksUpdater _remarksUpdater;
        private readonly DispatchingRelationsUpdater _relationsUpdater;
        private bool _isProjectLoadingInProgress;
        private IModelSearchService _modelSearchService;

        public MainTabViewModel(Guid id, IBimServices bimServices, IPilotServices pilotServices, FilesInUseContainer filesInUseContainer,
            ITypeImagesStorage imageStorage, ICoordinationModelUpdater coordinationModelUpdater, IModelListener modelListener)
        {
            Id = id;
            _pilotServices = pilotServices;
            _modelListener = modelListener;
            _dispatcher = bimServices.GetService<IContextThreadDispatcher>();
            DialogService = bimServices.GetService<IDialogService>();

            _updateDataService = new UpdateDataService();
            _coordinationModel = bimServices.GetService<IBimDataSourceFactory>().CreateCoordinationModel(_updateDataService, _dispatcher,
                pilotServices.FileProvider, filesInUseContainer, bimServices.GetService<IBimCacheInitializationService>(), this);

            var settings = new SerializableRenderSettings();
            bimServices.SettingsSerializer.Restore(settings);
            var remarksController = new RemarksController(_coordinationModel, pilotServices.ObjectCardControlProvider);
            _remarksController = remarksController;
            RenderViewerViewModel = new RenderViewerViewModel(this, null, remarksController, _dispatcher,
                bimServices.GetService<IExceptionListener>(), settings, pilotServices.PilotDialogService.Theme);
            // The remarks list: the loaded model parts' remarks shown in the scene on the UI thread, and the new remark commands.
            var remarks = new RemarksViewModel(RenderViewerViewModel, remarksController, pilotServices, this);
            _remarksUpdater = new DispatchingRemarksUpdater(remarks, _dispatcher);
            _updateDataService.Subscribe(_remarksUpdater);
            CoordinationModelInfo = new CoordinationModelInfoViewModel(remarks, pilotServices.ChatControlsProvider);
            // The tab is the main command source; the objects browser makes the objects tree and the object info panel.
            InitializeCommands();
            RenderViewerViewModel.MainCommandSource = this;
            // The versions panel: the loaded model parts' versions; a chosen one is shown through this tab.
            Versions = new ObjectsVersionsViewModel(this, pilotServices.TabServiceProvider, this, DialogService, _updateDataService,
                pilotServices.Repository, pilotServices.ClientInfo);
            ObjectsBrowser = new ObjectsBrowserViewModel(RenderViewerViewModel, _coordinationModel, this, DialogService, _updateDataService,
                pilotServices.Modifier, pilotServices.Repository, this, new NodeStateService(), imageStorage);
            ObjectsTree = ObjectsBrowser.ObjectsTreeViewModel;
            RenderViewerViewModel.ObjectsTree = ObjectsTree;
            // The render view model is the scene interaction (a remark's touch point selected in the scene).
            remarksController.ApplyScene(RenderViewerViewModel, RenderViewerViewModel.PopupsController);
            // The render view model is the scene's nodes updater: the model parts' nodes reach the scene and the
            // objects tree on the UI thread (the service holds its listeners weakly: the tab keeps the wrapper).
            _nodesUpdater = new DispatchingNodesUpdater(RenderViewerViewModel, _dispatcher);
            _updateDataService.Subscribe(_nodesUpdater);

            // The side bar's lists. A viewpoint takes the camera, clip planes and screenshots of the render
            // view model and the hidden nodes and loaded model parts of the objects tree.
            ViewpointsService = new ViewpointsService(pilotServices.Repository, _dispatcher, pilotServices.Modifier, RenderViewerViewModel,
                RenderViewerViewModel, (INodesVisibilityStateOwner)ObjectsTree, pilotServices.FileProvider);
            remarks.ViewpointsService = ViewpointsService;
            _stylesManagerTab = new BimStylesManagerTabViewModel(pilotServices.Repository, pilotServices.Modifier, pilotServices.ClientInfo.ConnectionString, _updateDataService, this, DialogService);
            _viewpointsTab = new ViewpointsTabViewModel(pilotServices.Repository, pilotServices.Modifier, DialogService, _updateDataService, ViewpointsService,
                pilotServices.ClientInfo, bimServices.GetService<IExceptionListener>(), pilotServices.FileProvider);
            // The search sets and clash journals of the model, the search panel over them and the search sets tab.
            SearchItemsService = new SearchItemsService(pilotServices.Repository, pilotServices.Modifier, _dispatcher);
            CollisionsJournalsService = new CollisionsJournalsService(pilotServices.Repository, pilotServices.Modifier, _dispatcher, pilotServices.FileProvider,
                _coordinationModel, ObjectsTree, RenderViewerViewModel);
            SearchSetReferencesSolver = new SearchSetReferencesSolver(SearchItemsService);
            SearchPanel = new SearchPanelTabViewModel(new SearchPanelViewModel(this, _dispatcher, _updateDataService, DialogService, CollisionsJournalsService,
                pilotServices.Repository.GetType("bim_clashDetectionJournal"), SearchItemsService, SearchSetReferencesSolver));
            _searchSetsTab = new SearchSetsTabViewModel(pilotServices.Repository, pilotServices.Modifier, DialogService, _updateDataService, SearchItemsService,
                SearchPanel.SearchPanelViewModel, pilotServices.ClientInfo, pilotServices.FileProvider);
            _collisionsTab = new CollisionsDetectorTabViewModel(pilotServices.Repository, pilotServices.Modifier, pilotServices.ClientInfo.ConnectionString, _updateDataService,
                bimServices.SecurityService, this, DialogService, pilotServices.TabServiceProvider, CollisionsJournalsService, pilotServices.TransitionManager,
                _searchSetsTab.MainViewModel, pilotServices.FileProvider);
            // The model check journals: checks run on the BIM server, their schemas saved through the journals modifier.
            _modelCheckerTab = new BimModelCheckerTabViewModel(pilotServices.Repository, pilotServices.Modifier, DialogService, _updateDataService, this,
                new BimModelCheckerService(pilotServices.Repository, pilotServices.FileProvider), _searchSetsTab.MainViewModel, pilotServices.TabServiceProvider,
                new BimJournalsModifier(pilotServices.Modifier, pilotServices.Repository, DialogService, new JournalsTypeProvider(pilotServices.Repository)),
                pilotServices.ClientInfo, pilotServices.FileProvider);
            // The photo browser (a side-bar tab), shown for the opened coordination model.
            RealViewBrowser = new RealViewBrowserViewModel(pilotServices.Repository, pilotServices.Modifier, _dispatcher, pilotServices.FileProvider,
                DialogService, this, RenderViewerViewModel);
            SidebarTabs = new List<ISidebarTab>
            {
                new BimStylesTabViewModel(pilotServices.Repository, pilotServices.Modifier, _stylesManagerTab.ActiveStylesViewModel, pilotServices.ClientInfo.ConnectionString,
                    _updateDataService, this, DialogService, pilotServices.FileProvider),
                _stylesManagerTab,
                _viewpointsTab,
                _searchSetsTab,
                _collisionsTab,
                _modelCheckerTab,
                RealViewBrowser
            };
            // The objects browser's info panel; the model parts' relations reach it through this tab.
            ObjectInfo = ObjectsBrowser.ObjectInfoViewModel;
            _relationsUpdater = new DispatchingRelationsUpdater(this, _dispatcher);
            _updateDataService.Subscribe(_relationsUpdater);
        }

        private readonly BimStylesManagerTabViewModel _stylesManagerTab;
        private readonly ViewpointsTabViewModel _viewpointsTab;
        private readonly SearchSetsTabViewModel _searchSetsTab;
        private readonly CollisionsDetectorTabViewModel _collisionsTab;
        private readonly BimModelCheckerTabViewModel _modelCheckerTab;

        /// <summary>
        /// The search panel (a bottom panel tab) the search sets tab runs its sets in.
        /// </summary>
        public SearchPanelTabViewModel SearchPanel { get; }

        /// <summary>
        /// The side bar's tabs: the styles list, the active styles, the viewpoints, the search sets, the clash journals, the model
        /// check journals, the photos.
        /// </summary>
        public List<ISidebarTab> SidebarTabs { get; }

        public Guid Id { get; }

        public Guid? CoordinationModelId => _coordinationModel.CoordinationModelId;

        public ICoordinationModel CoordinationModel => _coordinationModel;

        public IDialogService DialogService { get; }

        public RenderViewerViewModel RenderViewerViewModel { get; }

        public CoordinationModelInfoViewModel CoordinationModelInfo { get; }

        public ObjectInfoViewModel ObjectInfo { get; }

        /// <summary>
        /// The objects tree, the object info panel and the tree's toolbar.
        /// </summary>
        public ObjectsBrowserViewModel ObjectsBrowser { get; }

        public RealViewBrowserViewModel RealViewBrowser { get; }

        public ISearchItemsService SearchItemsService { get; }

        public ISearchSetReferencesSolver SearchSetReferencesSolver { get; }

        public IViewpointsService ViewpointsService { get; }

        public ICollisionsJournalsService CollisionsJournalsService { get; }

        public IObjectsTree ObjectsTree { get; }

        /// <summary>
        /// The versions panel, shown while ToggleVersionsVisibilityCommand is checked.
        /// </summary>
        public ObjectsVersionsViewModel Versions { get; }

        public IVersionController VersionController => Versions;

        public bool IsProjectLoadingInProgress => _isProjectLoadingInProgress;

        public bool IsInCompareMode => _coordinationModel.InCompareMode;

        public IModelViewer GetViewer() => this;

        #region Opening

        /// <summary>
        /// Opens the coordination model by its id, as a restored tab does.
        /// </summary>
        public async void OpenProject(Guid coordinationModelId)
        {
            var coordinationModel = await _pilotServices.Repository.GetObjectAsync(coordinationModelId, _dispatcher);
            await OpenProjectAsync(coordinationModel, null);
        }

        /// <summary>
        /// Opens the coordination model with the given parts and shortcuts, or with all its parts.
        /// </summary>
        public async Task OpenProjectAsync(IDataObject coordinationModel, IEnumerable<Guid> modelPartsAndShortcutsToLoadIds)
        {
            if (CoordinationModelId.HasValue)
                OnProjectUnloaded();

            OnProjectLoading();
            try
            {
                await _coordinationModel.OpenAsync(coordinationModel, modelPartsAndShortcutsToLoadIds);
                RealViewBrowser.Initialize(coordinationModel);
            }
            finally
            {
                OnProjectLoaded();
            }
            // The styles holder hands the coordination model on to the styles list; a style finds its
            // elements through the search over the model parts' indexes (the search manager add-ons get).
            // The search panel gets the same search (its clash journal and search set references through
            // the tab's services) and the loaded model parts, whose properties it offers.
            (_modelSearchService as IDisposable)?.Dispose();
            _modelSearchService = await new ModelSearchManager(_pilotServices.Repository, _pilotServices.FileProvider,
                CollisionsJournalsService, SearchSetReferencesSolver).GetModelSearchServiceAsync(coordinationModel.Id);
            _updateDataService.SearchServiceUpdated((IModelSearchServiceEx)_modelSearchService);
            UpdateModelPartsState(true);
            await _stylesManagerTab.ActiveStylesViewModel.InitializeStylesAsync(coordinationModel, _modelSearchService);
            await _stylesManagerTab.ActiveStylesViewModel.SubscribeChanges(coordinationModel, CancellationToken.None);
            await _viewpointsTab.InitAsync(coordinationModel, CancellationToken.None);
            await _searchSetsTab.InitAsync(coordinationModel, CancellationToken.None);
            await _collisionsTab.InitAsync(coordinationModel, CancellationToken.None);
            await _modelCheckerTab.InitAsync(coordinationModel, CancellationToken.None);
        }

        private void UpdateModelPartsState(bool isLatestVersion)
        {
            var modelParts = _coordinationModel.ModelParts.ToDictionary(x => x.Id, x => x.ModelPartName);
            _updateDataService.ModelPartStateUpdated(new ModelPartsState { IsLatestVersion = isLatestVersion, ModelParts = modelParts, LoadedModelParts = modelParts.Keys.ToList() });
        }

        public Task OpenProjectAndAddModelPartAsync(IDataObject coordinationModel, Guid modelPartIdToAdd)
        {
            return OpenProjectAsync(coordinationModel, new[] { modelPartIdToAdd });
        }

        public void OnProjectLoading()
        {
            _isProjectLoadingInProgress = true;
            _modelListener.OnModelOpened(this);
        }

        public void OnProjectLoaded()
        {
            _isProjectLoadingInProgress = false;
            _modelListener.OnModelLoaded(this);
        }

        public void OnProjectUnloaded()
        {
            UnloadAll();
            _modelListener.OnModelClosed(this);
        }

        public void UnloadAll()
        {
            _coordinationModel.Close();
        }

        #endregion

        #region Tab page

        public void SetActiveRenderTabId(Guid tabId)
        {
            RenderViewerViewModel.SetTabId(Id, tabId);
        }

        public void SetIsTabActive(bool isActive, Guid activeTabId)
        {
            RenderViewerViewModel.SetIsActive(isActive, activeTabId);
        }

        public void OnUndocked(IntPtr handle)
        {
            RenderViewerViewModel.OnUndocked(handle);
        }

        public void OnDocked()
        {
            RenderViewerViewModel.OnDocked();
        }

        #endregion

        #region Model parts

        public async void OnModelPartLoadingRequested(Guid modelPartId)
        {
            await _coordinationModel.ReloadModelPartsAsync(new[] { modelPartId });
        }

        public void OnModelPartUnloadingRequested(Guid modelPartId)
        {
            _coordinationModel.UnloadModelPart(modelPartId);
        }

        public void OnModelPartPropertiesUpdated(Guid modelPartId)
        {
            _coordinationModel.GetModelPart(modelPartId)?.NotifyAttributesChanged();
        }

        public void UpdateModelPartPlacement(Guid modelPartId, ModelPartPlacement placement)
        {
            _coordinationModel.GetModelPart(modelPartId)?.EditPlacement(placement, _pilotServices.Modifier);
        }

        public void ToggleNodesHighlighting(bool highlighted, BimDiffKind color)
        {
            foreach (var modelPart in _coordinationModel.ModelParts)
                modelPart.SetNodesHighlighting(highlighted, color);
        }

        public void ToggleNodesVisibility(bool isVisible, BimDiffKind color)
        {
            foreach (var modelPart in _coordinationModel.ModelParts)
                modelPart.SetNodesVisibility(isVisible, color);
        }

        public IEnumerable<IfcNode> GetHistoryIfRemarkIsOutdated(IfcNodeId nodeId, DateTime revisionFrom)
        {
            return _coordinationModel.GetNodeHistory(nodeId, revisionFrom);
        }

        /// <summary>
        /// Remarks are shown from the remarks list, which no viewer tab holds.
        /// </summary>
        public void SetRemarksVisibility(IEnumerable<IfcNode> nodes, bool onUnloadModelPart)
        {
        }

        #endregion

        #region Navigation (NavigationRequestHandler)

        public void OpenCoordinationModelChatTab()
        {
            if (!CoordinationModelId.HasValue)
                return;
            CoordinationModelInfo.Initialize(CoordinationModelId.Value);
            CoordinationModelInfo.CoordinationModelChatsViewModel.IsSelected = true;
        }

        /// <summary>
        /// A link's model part version (MaxValue: the actual one) is chosen in the versions panel, which shows it.
        /// </summary>
        public void SetSelectionAndNavigate(DateTime version, IfcNodeId? nodeId, bool isolate)
        {
            if (version != DateTime.MaxValue)
                Versions.LoadVersion(version);
            if (!nodeId.HasValue)
                return;
            ObjectsTree.SetSelectedObjectsAndIsolate(new[] { nodeId.Value }, isolate);
            RenderViewerViewModel.ZoomToFit(new[] { nodeId.Value });
        }

        /// <summary>
        /// Shows the journal's side-bar panel (the model check journals for a model check, else the clash journals)
        /// and selects the journal in its folder there.
        /// </summary>
        public async void SelectJournal(IDataObject journal)
        {
            if (journal.Type.Name == "bim_informationModelCheck")
            {
                _modelCheckerTab.IsSelected = true;
                await _modelCheckerTab.MainViewModel.NavigateToItem(journal.Id);
                return;
            }
            _collisionsTab.IsSelected = true;
            await _collisionsTab.MainViewModel.NavigateToItem(journal.Id);
        }

        public Task SelectRemarkAsync(IDataObject remark)
        {
            _remarksController.SelectRemark(remark.Id, true, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Restores the whole viewpoint (camera, clip planes and boxes, model parts, hidden nodes) as the
        /// viewpoints list does.
        /// </summary>
        public async void NavigateToViewPoint(IDataObject viewpoint)
        {
            await ViewpointsService.NavigateToAndSelectViewpointAsync(viewpoint.Id);
        }

        /// <summary>
        /// Selects the relation's object (its "bimModelPartId" and "bimObjectId") and shows it.
        /// </summary>
        public void SetObjectTreeSelectionAndViewpoint(IDataObject relationProxy)
        {
            var nodeId = relationProxy.GetIfcNodeIdFromAttributes();
            if (nodeId == Guid.Empty || !relationProxy.Attributes.TryGetValue("bimModelPartId", out var modelPartIdValue)
                || !Guid.TryParse(modelPartIdValue.ToString(), out var modelPartId))
                return;
            SetSelectionAndNavigate(DateTime.MaxValue, new IfcNodeId(nodeId, modelPartId), false);
        }

        /// <summary>
        /// Shows the search set (or folder) in the search sets tab; a search set is opened in the search panel.
        /// </summary>
        public void NavigateToSearchSetsTabItem(IDataObject searchSetOrFolder)
        {
            _searchSetsTab.IsSelected = true;
            _searchSetsTab.MainViewModel.NavigateToSearchItem(searchSetOrFolder.Id, searchSetOrFolder.Type.Name == "bim_searchSet");
        }

        #endregion

        #region Compare

        public async void CompareVersions(ObjectVersionModel actualVersion, ObjectVersionModel versionToCompare, IReadOnlyList<Guid> modelPartIds, bool dim)
        {
            await _coordinationModel.CompareVersionsAsync(actualVersion.DateUtc, versionToCompare.DateUtc, modelPartIds, dim);
        }

        public void ExitCompareMode()
        {
            _coordinationModel.ExitCompareMode();
        }

        public void OnCompareCancelled()
        {
            ExitCompareMode();
        }

        #endregion

        #region IVersionLoader (the versions panel)

        /// <summary>
        /// The model parts of the context (all when none is given) are shown in the chosen version; the
        /// search panel is told whether it is the actual one.
        /// </summary>
        public async void ShowVersion(DateTime? revisionFrom, DateTime revisionTo, List<Guid> modelPartContext = null)
        {
            await _coordinationModel.ShowVersionAsync(revisionFrom, revisionTo, modelPartContext);
            UpdateModelPartsState(Versions.IsVersionActual(revisionTo));
        }

        public void ShowVersionPanel()
        {
            ToggleVersionsVisibilityCommand.IsChecked = true;
        }

        public void HideVersionPanel()
        {
            ToggleVersionsVisibilityCommand.IsChecked = false;
        }

        /// <summary>
        /// The panel lists the versions; the tab keeps none of its own.
        /// </summary>
        public void OnVersionAdded(DateTime version)
        {
        }

        #endregion

        #region IRebuildOperationsListener

        public void OnRebuildOperationStarted(Guid modelPartId)
        {
            _coordinationModel.GetModelPart(modelPartId)?.SetState(ModelPartLoadingState.Loading, null);
        }

        public void OnRebuildOperationStatus(Guid modelPartId, string newStatus)
        {
            _coordinationModel.GetModelPart(modelPartId)?.SetState(ModelPartLoadingState.Loading, newStatus);
        }

        public void OnOperationComplete(Guid modelPartId)
        {
            _coordinationModel.GetModelPart(modelPartId)?.SetState(ModelPartLoadingState.Loaded, null);
        }

        public void OnRebuildOperationError(Guid modelPartId, string error)
        {
            _coordinationModel.GetModelPart(modelPartId)?.SetState(ModelPartLoadingState.Exception, error);
        }

        public void OnUpdateOperationError(Guid modelPartId, string error)
        {
            _coordinationModel.GetModelPart(modelPartId)?.SetState(ModelPartLoadingState.Exception, error);
        }

        #endregion

        /// <summary>
        /// The right panel's default tab: the model's chats.
        /// </summary>
        public void SelectDefaultRightPanelTab()
        {
            OpenCoordinationModelChatTab();
        }

        #region IRelationsUpdater

        public void AddOrUpdateRelations(IModelPartInfo modelPartInfo, IReadOnlyList<IDataObject> relations)
        {
            foreach (var relation in relations)
                ObjectInfo.AddOrUpdateRelation(relation);
        }

        public void DeleteRelations(IModelPartInfo modelPartInfo, IReadOnlyList<Guid> relations)
        {
            foreach (var id in relations)
                ObjectInfo.DeleteRelation(id);
        }

        #endregion

        public void Dispose()
        {
            if (CoordinationModelId.HasValue)
                _modelListener.OnModelClosed(this);
            _coordinationModel.Dispose();
            _updateDataService.Dispose();
            _remarksUpdater.Dispose();
            (_modelSearchService as IDisposable)?.Dispose();
            CoordinationModelInfo.Dispose();
            Versions.Dispose();
            ObjectsBrowser.Dispose();
            RealViewBrowser.Dispose();
            SearchItemsService.Dispose();
            CollisionsJournalsService.Dispose();
        }

        /// <summary>
        /// A search's result is selected in the objects tree.
        /// </summary>
        public void OnSearchSetResult(HashSet<IfcNodeId> result)
        {
            ObjectsTree.SetSelectedObjects(result);
        }
    }
}
