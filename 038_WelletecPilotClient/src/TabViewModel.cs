using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.DraftSearch;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.FullscreenView;
using Welletec.Pilot.Client.ReportExplorer;
using Welletec.Pilot.Client.Search;
using Welletec.Pilot.Client.Services.XpsMergerService;
using Welletec.Pilot.Client.TabDocumentPreview;
using Welletec.Pilot.Client.WorkingDaysCalendar;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Chats;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.PluginObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters;
using Welletec.Pilot.ProjectionsRepository.Tools.TypeFilters;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Commands;
using Welletec.Pilot.XpsRender.Signatures;
using Microsoft.Practices.Prism.Commands;
using Unity.Resolution;
using IClientDialogsService = Welletec.Pilot.Client.Services.IClientDialogsService;

namespace Welletec.Pilot.Client
{
    public class TabViewModel : PropertyChangedBase, ITabContentVewModel, ICanClose
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IContextWrapper _context;
        private readonly IMultiSelectManager _multiSelectManager;
        private readonly ICompareManager _comparator;
        private readonly TabProvider _tabProvider;
        private readonly ITabsService _tabsService;
        private readonly ILongProcessDialogManager _longProcessDialogManager;
        private readonly IDialogService _dialogService;
        private readonly IExtensionsObserver _extensionsObserver;
        private ITabContentVewModel _сontentViewModel;
        private readonly ITabTitleChangeProvider _tabTitleChangeProvider;
        private readonly IDocumentMergerService _documentMergerService;
        private bool _isActive;
        private readonly Guid _mainFeaturesGroupId = Guid.Parse("59D84A81-E3F7-40F5-AAC3-4BC0B897176A");
        private readonly Guid _enterpriseFeaturesGroupId = Guid.Parse("AD369759-6484-46E3-8BA6-E8855F61638C");
        private readonly Guid _extensionsFeaturesGroupId = Guid.Parse("BC03DD93-BF7A-445A-BEDB-73A68D895EB3");

        private TabViewModel(IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager,
            ICompareManager comparator, TabProvider tabProvider, IStatusBar statusBar, ITabTitleChangeProvider tabTitleChangeProvider, ITabsService tabsService, ILongProcessDialogManager longProcessDialogManager)
        {
            _viewModelContext = viewModelContext;
            _viewModelFactory = viewModelContext.ViewModelFactory;
            _context = viewModelContext.Context;
            _dialogService = viewModelContext.DialogService;
            _documentMergerService = viewModelContext.DocumentMergerService;
            _multiSelectManager = multiSelectManager;
            _extensionsObserver = viewModelContext.ExtensionsObserver;
            _comparator = comparator;
            StatusBar = statusBar;
            _tabsService = tabsService;
            _longProcessDialogManager = longProcessDialogManager;
            _tabProvider = tabProvider;
            _tabTitleChangeProvider = tabTitleChangeProvider;
        }

        public TabViewModel(IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager,
            ICompareManager comparator, TabProvider tabProvider, IStatusBar statusBar, ITabsService tabsService, ITabTitleChangeProvider tabTitleChangeProvider,
            ILongProcessDialogManager longProcessDialogManager, Guid? assignedId = null) : this(viewModelContext, multiSelectManager, comparator, tabProvider, statusBar, tabTitleChangeProvider, tabsService, longProcessDialogManager)
        {
            Id = assignedId ?? Guid.NewGuid();

            var commandGroups = new Dictionary<Guid, NewTabCommandGroup>();

            var mainGroup = new NewTabCommandGroup(_mainFeaturesGroupId, Properties.Resources.MainTools);

            // Guid.Empty as the object id makes the explorer restore the saved selection instead
            // of opening a node.
            var documentsCommand = new DelegateCommand(() => CreateDocumentExplorer(new NavigationTarget(Guid.Empty)))
            {
                Caption = Properties.Resources.Documents,
                Hint = Properties.Resources.DocumentsTabButtonHint,
                Icon = Icons.Instance.DocumentsIcon
            };
            mainGroup.Commands.Add(documentsCommand);

            var nextTaskCommand = new DelegateCommand(() => CreateNextTaskViewer(null))
            {
                Caption = Properties.Resources.NextTasks,
                Hint = Properties.Resources.TasksTabButtonHint,
                Icon = Icons.Instance.TasksIcon
            };
            mainGroup.Commands.Add(nextTaskCommand);

            var reportCommand = new DelegateCommand(() => CreateReportViewer(null))
            {
                Caption = Properties.Resources.Reports,
                Hint = Properties.Resources.ReportsTabButtonHint,
                Icon = Icons.Instance.ReportsIcon
            };
            mainGroup.Commands.Add(reportCommand);

            var chatsCommand = new DelegateCommand(() => CreateChatsViewer(null))
            {
                Caption = Properties.Resources.Chats,
                Hint = Properties.Resources.ChatsTabButtonHint,
                Icon = Icons.Instance.ChatsIcon
            };
            mainGroup.Commands.Add(chatsCommand);

            commandGroups.Add(_mainFeaturesGroupId, mainGroup);

            AddEnterpriseCommands(commandGroups);

            // Extensions run after the built-in groups exist, so a page host can find and add to
            // the main or enterprise group by its id, as well as add groups of its own.
            AddExtensionCommands(commandGroups);

            // The new-tab page is built only after the enterprise and extension groups are added,
            // so it receives every group; the captions are prefixed afterwards, on the same
            // command objects the page already holds.
            CreateNewTab(commandGroups);

            // WPF treats an underscore in a caption as an access-key marker, so each new-tab
            // command gets one in front; a caption that already holds an underscore, or is null or
            // empty, is left as it is, so extension captions are not prefixed twice.
            foreach (var command in commandGroups.Values.SelectMany(g => g.Commands))
            {
                if (!string.IsNullOrEmpty(command.Caption) && !command.Caption.Contains("_"))
                {
                    command.Caption = "_" + command.Caption;
                }
            }
        }

        /// <summary>
        /// Exactly one view is chosen by the target type; a type with no branch leaves the empty
        /// new-tab page made by the chained constructor.
        /// </summary>
        public TabViewModel(IViewModelContext viewModelContext, NavigationTarget target, IMultiSelectManager multiSelectManager,
            ICompareManager comparator, TabProvider tabProvider, IStatusBar statusBar, ITabsService tabsService,
            ITabTitleChangeProvider tabTitleChangeProvider, ILongProcessDialogManager longProcessDialogManager)
            : this(viewModelContext, multiSelectManager, comparator, tabProvider, statusBar, tabsService, tabTitleChangeProvider, longProcessDialogManager)
        {
            // This repeats what the private constructor already assigns.
            _viewModelContext = viewModelContext;

            // Structure-search back and child references open in the document explorer, the same
            // as plain document targets.
            if (target.Type == NavTargetType.Documents || target.Type == NavTargetType.StructureSearchBackRef || target.Type == NavTargetType.StructureSearchChildRef)
                CreateDocumentExplorer(target);

            if (target.Type == NavTargetType.Reports)
                CreateReportViewer(target);

            if (target.Type == NavTargetType.Chats)
                CreateChatsViewer(target);

            if (target.Type == NavTargetType.DraftSearch)
                CreateDraftSearchViewer();

            if (target.Type == NavTargetType.MergeTemporaryObjects)
                CreateXpsMerger();

            // Tasks for an organisation unit open in the same next-tasks viewer as ordinary tasks.
            if (target.Type == NavTargetType.Tasks || target.Type == NavTargetType.OrgunitTasks)
                CreateNextTaskViewer(target);

            if (target.Type == NavTargetType.WorkingDaysCalendar)
                CreateWorkingDaysCalendarViewer(target);
        }

        /// <summary>
        /// A null view keeps the new-tab page built by the chained constructor; otherwise that page
        /// is replaced by the given view.
        /// </summary>
        public TabViewModel(IViewModelContext viewModelContext, FrameworkElement view, string title,
            IMultiSelectManager multiSelectManager, ICompareManager comparator, TabProvider tabProvider,
            IStatusBar statusBar, ITabsService tabsService, ITabTitleChangeProvider tabTitleChangeProvider, ILongProcessDialogManager longProcessDialogManager, Guid? assignedId = null) : this(viewModelContext, multiSelectManager, comparator, tabProvider, statusBar, tabsService, tabTitleChangeProvider, longProcessDialogManager, assignedId)
        {
            if (view != null)
            {
                CreateNewOpenSpaceTab(view, title);
            }
        }

        public IStatusBar StatusBar { get; }

        /// <summary>
        /// Swapping content deactivates the old view model first, then gives the new one the tab's
        /// current active state, so only the shown content ever believes it is active. A null value
        /// is allowed and leaves nothing active.
        /// </summary>
        public ITabContentVewModel ContentViewModel
        {
            get => _сontentViewModel;
            set
            {
                _сontentViewModel?.SetIsActive(false);
                _сontentViewModel = value;
                _сontentViewModel?.SetIsActive(_isActive);
                NotifyOfPropertyChange(nameof(ContentViewModel));
            }
        }

        public Guid Id { get; private set; }

        public void Clear(bool isClose = false)
        {
            (_сontentViewModel as ICanClose)?.Clear(isClose);
        }

        public void NotifyOrgUnitChanged()
        {
            _сontentViewModel?.NotifyOrgUnitChanged();
        }

        public void OnLocationChanged()
        {
            _сontentViewModel?.OnLocationChanged();
        }

        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
            _сontentViewModel?.Reconnect(context, multiSelectManager);
        }

        /// <summary>
        /// Unlike the other pass-through members, this one has no null check and throws if there is
        /// no content.
        /// </summary>
        public bool CloseOnReconnect()
        {
            return ContentViewModel.CloseOnReconnect();
        }

        public TabS GetTabState()
        {
            return _сontentViewModel?.GetTabState();
        }

        public void ApplyTabState(TabS state)
        {
            _сontentViewModel?.ApplyTabState(state);
        }

        /// <summary>
        /// The tab itself never handles navigation and always reports false.
        /// </summary>
        public bool NavigateTo(NavigationTarget navigationTarget)
        {
            return false;
        }

        /// <summary>
        /// The flag is stored before the content is told, so content set later through
        /// ContentViewModel gets the same state. Only activation is published, and deactivation is
        /// not.
        /// </summary>
        public void SetIsActive(bool isActive)
        {
            _isActive = isActive;

            if (isActive)
                PublishEvent(new ActiveTabChangedEventArgs(Id));

            ContentViewModel?.SetIsActive(_isActive);
        }

        public void OnUndocked(IntPtr handle)
        {
            PublishEvent(new TabUndockedEventArgs(Id, handle));
        }

        public void OnDocked()
        {
            PublishEvent(new TabDockedEventArgs(Id));
        }

        public bool CanClose(Action bringIntoView)
        {
            return true;
        }

        private void AddExtensionCommands(IDictionary<Guid, NewTabCommandGroup> commandGroups)
        {
            // ToList takes a snapshot of the registered pages before any of them runs, so a page
            // that changes the registrations does not disturb this loop. Each host is disposed
            // right after its page builds, so a page cannot keep adding commands later.
            foreach (var page in _extensionsObserver.GetService<INewTabPage>().ToList())
            {
                using (var host = new NewTabPageHost(commandGroups, page))
                {
                    page.BuildNewTabPage(host);
                }
            }
        }

        private void AddEnterpriseCommands(IDictionary<Guid, NewTabCommandGroup> commandGroups)
        {
            // The group is created before the edition check, but it is added to the dictionary
            // only on the paid path; on other editions the method returns early and the new-tab
            // page shows no enterprise group.
            var enterpriseEdition = new NewTabCommandGroup(_enterpriseFeaturesGroupId, Properties.Resources.EnterpriseFeatures);
            var clientFeatures = _context.GetClientFeatures();
            if (clientFeatures != ClientFeatures.Advanced &&
                clientFeatures != ClientFeatures.Paid) return;
            var draftSearchCommand = new DelegateCommand(() => CreateDraftSearchViewer())
            {
                Caption = Properties.Resources.DraftSearch,
                Hint = Properties.Resources.DraftSearchTabButtonHint,
                Icon = Icons.Instance.DraftSearchIcon
            };
            enterpriseEdition.Commands.Add(draftSearchCommand);

            var documentMergerCommand = new DelegateCommand(() => CreateXpsMerger())
            {
                Caption = Properties.Resources.DocumentMerger,
                Hint = Properties.Resources.DocumentMergerTabButtonHint,
                Icon = Icons.Instance.XpsMergerIcon
            };
            enterpriseEdition.Commands.Add(documentMergerCommand);

            var feature = _viewModelFactory.Create<ICamera360TabFeature>();
            // The camera command is offered only when the factory yields a feature and the
            // repository knows its album type; otherwise the command is left out and the other
            // enterprise commands still appear.
            if (feature != null && _context.GetRepository().GetType(feature.AlbumTypeName) != MType.Null)
            {
                var camera360Command = new DelegateCommand(() => CreateCamera360Feature(feature))
                {
                    Caption = feature.TabCaption,
                    Hint = feature.TabHint,
                    Icon = feature.TabIcon
                };
                enterpriseEdition.Commands.Add(camera360Command);
            }

            var workingDaysCalendarCommand = new DelegateCommand(() => CreateWorkingDaysCalendarViewer(null))
            {
                Caption = Properties.Resources.WorkingDaysCalendarCaption,
                Hint = Properties.Resources.WorkingDaysCalendarButtonHint,
                Icon = Icons.Instance.WorkingDaysCalendarIcon
            };
            enterpriseEdition.Commands.Add(workingDaysCalendarCommand);

            commandGroups.Add(_enterpriseFeaturesGroupId, enterpriseEdition);
        }

        private void CreateNewTab(IDictionary<Guid, NewTabCommandGroup> commandGroups)
        {
            // The field is set directly instead of through ContentViewModel. No SetIsActive call
            // or change notification happens, which is fine here because this runs only in the
            // constructor, before any view is bound.
            _сontentViewModel = new NewTabViewModel(commandGroups, _viewModelContext,
                new ObjectDashboardNavigation(CreateDocumentExplorer),
                new ObjectDashboardNavigation(CreateNextTaskViewer));
        }

        private void CreateNewOpenSpaceTab(FrameworkElement view, string title)
        {
            var model = new OpenSpaceViewModel(view, title, Id, _tabTitleChangeProvider, _extensionsObserver);
            ContentViewModel = model;
        }

        private void CreateDocumentExplorer(NavigationTarget target)
        {
            var explorerModel = CreateDocumentExplorerViewModel(target);
            ContentViewModel = explorerModel;
        }

        private void CreateDraftSearchViewer()
        {
            var draftSearch = new DraftSearchViewModel(_context, _dialogService);
            var preview = new TabDocumentPreviewModel(_context, _multiSelectManager, _dialogService,
                _tabTitleChangeProvider, StatusBar, _comparator, _tabProvider, _tabTitleChangeProvider, _viewModelContext, _longProcessDialogManager, _extensionsObserver);
            ContentViewModel = new DraftSearchTabViewModel(draftSearch, preview, _context.GetNavigationProvider(), _tabTitleChangeProvider);
        }

        private DocumentExplorerViewModel CreateDocumentExplorerViewModel(NavigationTarget target)
        {
            var typeFilter = new ListViewTypeFilter(() => _context.GetRepository());
            var objectList = _viewModelFactory.Create<ObjectListViewerViewModel>(
                new DependencyOverride<ObjectsViewProperties>(new ObjectsViewProperties(typeFilter, true, new ObjectFilter(new List<IObjectFilterCriterion>()))),
                new DependencyOverride<INodeViewModelFactory>(new NodeViewModelFactory()),
                new DependencyOverride<IMultiSelectManager>(_multiSelectManager),
                new DependencyOverride<IProjectionsRepository>(_context.GetRepository()));
            // The drop target reads CurrentParent when a drop happens, not now, so imported files
            // land in the folder shown at that moment.
            objectList.ObjectsListViewModel.FilesDropTarget = _viewModelFactory.Create<Client.AutoImport.AutoimportFilesDropTarget>(new DependencyOverride<Func<INodeViewModel>>(() => objectList.ObjectsListViewModel.CurrentParent));
            var fullscreenListViewModel = _viewModelFactory.Create<FullscreenListViewModel>(
                new DependencyOverride<IContextWrapper>(_context),
                new DependencyOverride<IViewModelContext>(_viewModelContext),
                new DependencyOverride<ObjectsViewProperties>(new ObjectsViewProperties(typeFilter)),
                new DependencyOverride<INodeViewModelFactory>(new NodeViewModelFactory()));
            var explorerModel = _viewModelFactory.Create<DocumentExplorerViewModel>(
                new DependencyOverride<IContextWrapper>(_context),
                new DependencyOverride<IMultiSelectManager>(_multiSelectManager),
                new DependencyOverride<ICompareManager>(_comparator),
                new DependencyOverride<IComparableTabProvider>(_tabProvider),
                new DependencyOverride<IStatusBar>(StatusBar),
                new DependencyOverride<ITabTitleChangeProvider>(_tabTitleChangeProvider),
                new DependencyOverride<IObjectListViewerViewModel>(objectList),
                new DependencyOverride<ITabsService>(_tabsService),
                new DependencyOverride<IExtensionsObserver>(_extensionsObserver),
                new DependencyOverride<FullscreenListViewModel>(fullscreenListViewModel));


            // A target with an object id opens that node. Without one, the explorer restores the
            // last Documents selection from the navigation provider, if there is one; pulling the
            // selection out means a later explorer does not reuse it.
            if (target.ObjectId != Guid.Empty)
            {
                explorerModel.ShowNode(target, false);
            }
            else
            {
                var repository = _context.GetNavigationProvider();
                if (repository != null)
                    explorerModel.ObjectListViewerViewModel.ApplyListViewState(repository.PullOutSelection(NavTargetType.Documents));
            }

            return explorerModel;
        }

        private void CreateNextTaskViewer(NavigationTarget target)
        {
            var explorerModel = _viewModelFactory.Create<NextTasksTabViewModel>(
                new DependencyOverride<ITitleChangeProvider>(_tabTitleChangeProvider),
                new DependencyOverride<IProjectionsRepository>(_context.GetRepository()),
                new DependencyOverride<ITabsService>(_tabsService),
                new DependencyOverride<IDocumentSigner>(_multiSelectManager));
            ContentViewModel = explorerModel;
            if (target != null)
                explorerModel.NavigateTo(target);
        }

        private void CreateChatsViewer(NavigationTarget target)
        {
            var viewer = new ChatsViewerViewModel(_viewModelContext, _tabTitleChangeProvider, "ChatsTab");
            ContentViewModel = viewer;
            // With no target, the first pulled-out chat selection is opened if there is one; a
            // missing provider, an empty selection or Guid.Empty opens no chat.
            if (target == null)
            {
                var selection = _context.GetNavigationProvider()?.PullOutSelection(NavTargetType.Chats);
                var id = selection?.FirstOrDefault();
                if (id != null && id != Guid.Empty)
                    viewer.NavigateTo(new NavigationTarget(id.Value) { Type = NavTargetType.Chats });
            }
            else
            {
                if (target.ObjectId != Guid.Empty)
                    viewer.NavigateTo(target);
            }
        }

        private void CreateWorkingDaysCalendarViewer(NavigationTarget target)
        {
            var workingDaysTypesFilter = new WorkingDaysCalendarTypesFilter(_context, _dialogService.UiThreadDispatcher);
            var workingDaysCalendarObjectsListViewModel = _viewModelFactory.Create<WorkingDaysCalendarObjectsListViewModel>(
                new DependencyOverride<ObjectsViewProperties>(new ObjectsViewProperties(workingDaysTypesFilter)),
                new DependencyOverride<INodeViewModelFactory>(new NodeViewModelFactory()));

            var listViewerViewModel = _viewModelFactory.Create<ObjectListViewerViewModel>(
                new DependencyOverride<ObjectsListViewModel>(workingDaysCalendarObjectsListViewModel),
                new DependencyOverride<ObjectsViewProperties>(new ObjectsViewProperties(workingDaysTypesFilter)),
                new DependencyOverride<INodeViewModelFactory>(new NodeViewModelFactory()),
                new DependencyOverride<IProjectionsRepository>(_context.GetRepository()));
            // The report and calendar lists show no vertical toolbar, and their context menu comes
            // from the specialised list view model instead of the default one.
            listViewerViewModel.VerticalToolbarViewModel = null;
            listViewerViewModel.NavigationControlViewModel.UpdateContextMenuViewModel(workingDaysCalendarObjectsListViewModel);

            var viewer = new WorkingDaysTabViewModel(_viewModelContext, _tabTitleChangeProvider, listViewerViewModel, _multiSelectManager);
            ContentViewModel = viewer;
        }

        private void CreateReportViewer(NavigationTarget target)
        {
            var reportTypesFilter = new ReportTypesFilter(_context, _dialogService.UiThreadDispatcher);
            var reportObjectsListViewModel = _viewModelFactory.Create<ReportObjectsListViewModel>(
                new DependencyOverride<ObjectsViewProperties>(new ObjectsViewProperties(reportTypesFilter)),
                new DependencyOverride<INodeViewModelFactory>(new NodeViewModelFactory()));

            var listViewerViewModel = _viewModelFactory.Create<ObjectListViewerViewModel>(
                new DependencyOverride<ObjectsListViewModel>(reportObjectsListViewModel),
                new DependencyOverride<ObjectsViewProperties>(new ObjectsViewProperties(reportTypesFilter)),
                new DependencyOverride<INodeViewModelFactory>(new NodeViewModelFactory()),
                new DependencyOverride<IProjectionsRepository>(_context.GetRepository()));
            listViewerViewModel.VerticalToolbarViewModel = null;
            listViewerViewModel.NavigationControlViewModel.UpdateContextMenuViewModel(reportObjectsListViewModel);

            var reportExplorer = _viewModelFactory.Create<ReportExplorerViewModel>(
                new DependencyOverride<ITabTitleChangeProvider>(_tabTitleChangeProvider),
                new DependencyOverride<IObjectListViewerViewModel>(listViewerViewModel),
                new DependencyOverride<IMultiSelectManager>(_multiSelectManager));
            ContentViewModel = reportExplorer;
            // A null target or one without an object id opens the report list with nothing
            // selected.
            if (target != null && target.ObjectId != Guid.Empty)
                reportExplorer.NavigateTo(target);
        }

        private void CreateXpsMerger()
        {
            ContentViewModel = _documentMergerService.CreateXpsMergerTab(_tabTitleChangeProvider, _context, _dialogService, _multiSelectManager);
        }

        private void CreateCamera360Feature(ICamera360TabFeature feature)
        {
            // A fresh Id is assigned before GetContent so the feature content and the
            // FeatureSpaceViewModel share it; after this the tab reports the new Id in its docked,
            // undocked and active events, not the one it was created with.
            Id = Guid.NewGuid();
            var xpsViewerFactory = new XpsViewerFactory(_viewModelFactory.Create<IPreviewModelBuilder>(), _context);
            var memoryRepository = _context.GetRepository();
            // Every object the camera feature changes goes through this modifier, built on the
            // in-memory repository and the client file storage.
            var objectModifier = new PluginObjectModifier(memoryRepository.NewModifier(), _context.GetFileStorage(), memoryRepository.AsBackend(), new Guid("5C027089-635B-4E22-9FAD-6F066D83E58A"));
            var pilotStorage = _viewModelContext.PilotStorage;
            var pluginDispatcher = _viewModelContext.DialogService.UiThreadDispatcher;
            var dataObjectProvider = new StorageDataObjectProviderAdaptor(pilotStorage);
            // Objects for the feature load at low priority.
            var asyncObjectLoader = new AsyncObjectLoader(memoryRepository, _viewModelContext.ConnectionListener, null, OperationPriority.Low);
            var objectsRepository =
                new ObjectsRepository(
                    new PluginObjectsRepository(memoryRepository, dataObjectProvider, pilotStorage, _viewModelContext.ReportsProvider, _viewModelContext.ConnectionListener, pluginDispatcher, asyncObjectLoader));
            var fileProvider = new PluginFileProvider(_context.GetFileStorage());
            var objectCardControlProvider = new ExtensionObjectCardControlProvider(_viewModelContext);
            var clientDialogsService = _viewModelFactory.Create<IClientDialogsService>();
            var applicationSettingsProvider = _viewModelFactory.Create<IApplicationSettingsProvider>();
            var pluginSearchService = new PluginSearchService(memoryRepository, _dialogService.UiThreadDispatcher, new SearchExpressionContextService(_context));
            var extensionsTypeConfigurationParser = new ExtensionsTypeConfigurationParser();
            var pluginTransitionManager = new PluginTransitionManager(new TransitionManager(memoryRepository));
            var pilotDialogService = new PilotDialogService(_context, clientDialogsService, applicationSettingsProvider.Settings);

            var result = feature.GetContent(Id, _tabsService, xpsViewerFactory, objectModifier, objectsRepository,
                fileProvider, objectCardControlProvider, pilotDialogService, extensionsTypeConfigurationParser, 
                pluginTransitionManager, pluginSearchService, pluginDispatcher);
            ContentViewModel = new FeatureSpaceViewModel(result, feature.TabCaption, Id, _tabTitleChangeProvider, feature.TabStateHandler);
        }

        /// <summary>
        /// Every IEventAggregator registered by extensions receives the message. With none
        /// registered nothing is sent, and an exception from one aggregator stops delivery to the
        /// rest.
        /// </summary>
        private void PublishEvent(object message)
        {
            _extensionsObserver.GetService<IEventAggregator>()
                .ToList()
                .ForEach(s => s.Publish(message));
        }
    }
}
