/*
 * Connects the BIM viewer to the host's tab system through a new-tab button and a Ctrl+B hotkey,
 * creating one MainTabViewModel per host tab and keeping it in a dictionary keyed by tab id. The
 * constructor registers shared services (dialogs, dispatcher, exception listener, data source
 * factory, cache initialization, conditions export) with the BIM service registry before any tab
 * exists, then publishes itself as Instance. Host events for closing, activating, docking and
 * unloading reach the matching view model through that same dictionary. A tab's state is saved as
 * its coordination model id, so restoring the tab can reopen the project. Other extensions can
 * also ask it for model viewers, storages and collision journals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.Views;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Data.Services;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.CollisionJournal;
using Welletec.Pilot.Bim.SDK.ModelViewer;
using Welletec.Pilot.Bim.SDK.ModelStorage;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters.FilterSettings;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Service;
using Welletec.Pilot.SDK;
using IDataObject = Welletec.Pilot.SDK.IDataObject;
using Welletec.Pilot.SDK.HotKey;
using Welletec.Pilot.BimViewer.SDK.Storage;
using Welletec.Pilot.BimViewer.SDK.Collisions;
using Welletec.Pilot.Themes;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Viewer
{
    public class ViewerExtension : INewTabPagePlugin, INewTabPage, ITabStateHandler, IHotKey<ObjectsViewContext>,
        IHandle<UnloadedEventArgs>, IHandle<CloseTabEventArgs>, IHandle<ActiveTabChangedEventArgs>,
        IHandle<TabUndockedEventArgs>, IHandle<TabDockedEventArgs>, IModelManager, IModelListener,
        IModelStorageProvider, ICollisionJournalProvider
    {
        private readonly IPilotServices _pilotServices;
        private readonly IBimServices _bimServices;
        private readonly IRequirementsChecker _requirementsChecker;
        private readonly IOpenedTabsListener _openedTabsListener;

        #region Markup
        private const string COMMAND_NAME = "OpenBIMViewer";

        /// <summary>
        /// Used as the title of every tab this class opens or replaces, and as the title saved with
        /// tab state.
        /// </summary>
        internal static string TITLE = Properties.Resources.BimViewerTabTitle;

        private static readonly string TOOL_TIP = Properties.Resources.BimViewerNewTabButtonHint;

        /// <summary>
        /// Host tab id to view model. NewBimViewerTab adds an entry for every viewer tab, and close
        /// or unload removes it. The handlers ignore tab ids that are not in this map.
        /// </summary>
        private readonly Dictionary<Guid, MainTabViewModel> _tabs = new Dictionary<Guid, MainTabViewModel>();

        /// <summary>
        /// Tag for this extension's saved tab state; TryAddTabAndRestoreState rejects state saved
        /// under any other id.
        /// </summary>
        private static readonly Guid TabsStateSerializationId = Guid.Parse("d36efd35-7f28-42ef-8345-ca9e4077cb52");

        private static readonly string BimGroupTitle = Properties.Resources.BimGroupTitle;

        #endregion
        private readonly IContextThreadDispatcher _contextThreadDispatcher;
        private readonly ITypeImagesStorage _imageStorage;
        private readonly ICoordinationModelUpdater _coordinationModelUpdater;
        public ICoordinationModelClientCreator CoordinationModelCreator { get; }
        public FilesInUseContainer FilesInUseContainer { get; }
        public IObjectsRepository Repository => _pilotServices.Repository;

        /// <summary>
        /// Runs once before the type is first used, so logging is configured before the instance
        /// constructor builds and registers services.
        /// </summary>
        static ViewerExtension()
        {
            LoggerSetup.Configure();
        }

        public ViewerExtension(IPilotServices pilotServices,
            IBimServices bimServices,
            IRequirementsChecker requirementsChecker,
            IOpenedTabsListener openedTabsListener)
        {
            FilesInUseContainer = new FilesInUseContainer();
            _imageStorage = new TypeImagesStorage();
            _pilotServices = pilotServices;
            // The filter settings feature is static and gets its repository and search service
            // here, so it relies on this constructor having run.
            FiltersSettingsFeature.SetRepository(Repository);
            FiltersSettingsFeature.SetSearchService(pilotServices.SearchService);
            _bimServices = bimServices;
            _requirementsChecker = requirementsChecker;
            _openedTabsListener = openedTabsListener;

            // Set before the services are built; if more than one extension is constructed, the
            // last one becomes Instance.
            Instance = this;

            var dialogService = new DialogService(pilotServices.PilotDialogService, bimServices.SettingsSerializer, pilotServices.TabServiceProvider);
            
            bimServices.RegisterService<IDialogService>(dialogService);

            var journalsModifier = new BimJournalsModifier(pilotServices.Modifier, pilotServices.Repository, dialogService, new JournalsTypeProvider(pilotServices.Repository));
            bimServices.RegisterService<IConditionsExportService>(new ConditionsExportService(pilotServices.Repository, journalsModifier, dialogService));

            // The dialog service's dispatcher is reused by the thread dispatcher registration, the
            // exception listener and the coordination model updater, so all of them share one
            // dispatcher.
            _contextThreadDispatcher = dialogService.Dispatcher;
            bimServices.RegisterService(_contextThreadDispatcher);

            var exceptionListener = new DispatchExceptionListener(dialogService.Dispatcher);
            bimServices.RegisterService<IExceptionListener>(exceptionListener);

            _coordinationModelUpdater = new CoordinationModelUpdater(_pilotServices.Repository, dialogService.Dispatcher);

            var bimDataSourceFactory = new BimDataSourceFactory(pilotServices.Repository, pilotServices.Modifier, exceptionListener, _coordinationModelUpdater);
            bimServices.RegisterService<IBimDataSourceFactory>(bimDataSourceFactory);

            var bimCacheInitializationService = new BimCacheInitializationService(ex => exceptionListener.HandleError(ex));
            bimServices.RegisterService<IBimCacheInitializationService>(bimCacheInitializationService);

            CoordinationModelCreator = new CoordinationModelCreator(_pilotServices.Repository, exceptionListener);
            // Registers this object with the host only after all BIM services above are in place.
            pilotServices.ServiceProvider.Register(this);

            ThemeHolder.CurrentTheme = pilotServices.PilotDialogService.Theme;
        }

        public static ViewerExtension Instance { get; private set; }
        public IEnumerable<ITab> GetTabs()
        {
            return _tabs.Values;
        }

        #region INewTabPage members

        /// <summary>
        /// Adds the BIM group to the new-tab page with one button in it; the icon variant depends
        /// on whether the host theme is dark.
        /// </summary>
        public void BuildNewTabPage(INewTabPageHost host)
        {
            var icon = IconLoader.GetIcon(_pilotServices.PilotDialogService.Theme == ThemeNames.Dark ? "BIMViewerDark.svg" : "BIMViewerLight.svg");
            var title = TITLE;
            host.SetGroup(BimGroupTitle, NewTabBimExtension.BimGroupId);
            host.AddButtonToGroup(title, COMMAND_NAME, TOOL_TIP, icon, NewTabBimExtension.BimGroupId);
        }

        /// <summary>
        /// The button reuses the current tab (showInNewTab is false) instead of opening another
        /// one.
        /// </summary>
        public void OnButtonClick(string name)
        {
            if (name == COMMAND_NAME)
            {
                NewBimViewerTab(false);
            }
        }

        /// <summary>
        /// Search order: first the active tab if it already shows this coordination model, then the
        /// first matching tab in dictionary order, which is activated. A new tab is opened and the
        /// project loaded only when no tab matches. The optional ids are used only on that last
        /// path, so a matching tab does not load them.
        /// </summary>
        public async Task<MainTabViewModel> ActivateOrCreateTabAsync(IDataObject coordinationModel, IEnumerable<Guid> modelPartsAndShortcutsToLoadIds = null)
        {
            var activeTabId = _pilotServices.TabServiceProvider.GetActiveTabPageId();
            if (_tabs.TryGetValue(activeTabId, out var vm) && vm.CoordinationModelId == coordinationModel.Id)
                return vm;

            foreach (var pair in _tabs)
            {
                if (pair.Value.CoordinationModelId != coordinationModel.Id)
                    continue;
                _pilotServices.TabServiceProvider.ActivateTabPage(pair.Key);
                return pair.Value;
            }
            vm = NewBimViewerTab(true);
            await vm.OpenProjectAsync(coordinationModel, modelPartsAndShortcutsToLoadIds);
            return vm;
        }

        /// <summary>
        /// The active tab is preferred when it already shows this model. A matching tab, active or
        /// not, gets modelPartIdToAdd reloaded, and only if it is not yet loaded.
        /// </summary>
        public async Task<MainTabViewModel> ActivateOrCreateTabAndAddModelPartAsync(IDataObject coordinationModel, Guid modelPartIdToAdd)
        {
            var activeTabId = _pilotServices.TabServiceProvider.GetActiveTabPageId();
            if (_tabs.TryGetValue(activeTabId, out var vm) && vm.CoordinationModelId == coordinationModel.Id)
            {
                if (!vm.CoordinationModel.IsModelPartLoaded(modelPartIdToAdd))
                    await vm.CoordinationModel.ReloadModelPartsAsync(new[] { modelPartIdToAdd });
                return vm;
            }

            foreach (var tab in _tabs)
            {
                if (tab.Value.CoordinationModelId != coordinationModel.Id)
                    continue;
                _pilotServices.TabServiceProvider.ActivateTabPage(tab.Key);
                if (!tab.Value.CoordinationModel.IsModelPartLoaded(modelPartIdToAdd))
                {
                    await tab.Value.CoordinationModel.ReloadModelPartsAsync(new[] { modelPartIdToAdd });
                }

                return tab.Value;
            }

            // With no matching tab, the part is added while the project opens rather than through
            // a separate reload.
            vm = NewBimViewerTab(true);
            await vm.OpenProjectAndAddModelPartAsync(coordinationModel, modelPartIdToAdd);
            return vm;
        }

        /// <summary>
        /// There are three modes. With showInNewTab, a host tab is opened first to get its id. With
        /// tabIdToReplace (state restore), an existing host tab is filled, and its active flag is
        /// set by comparing it with the host's active tab. Otherwise the active tab's title and
        /// content are replaced. Every mode stores the view model in _tabs under that id,
        /// overwriting any earlier entry, and notifies the opened-tabs listener.
        /// </summary>
        private MainTabViewModel NewBimViewerTab(bool showInNewTab, Guid? tabIdToReplace = null, Guid? projectId = null)
        {
            var view = new MainTabView();
            if (showInNewTab)
            {
                // The host tab has to exist before the view model is built, because the model
                // takes the tab id. The first empty view only holds the place until it is replaced
                // below.
                var tabId = _pilotServices.TabServiceProvider.OpenTabPageAndGetId(TITLE, view);
                view = NewViewerTab(tabId);
                _pilotServices.TabServiceProvider.UpdateTabPageContent(tabId, TITLE, view);
                view.MainTabViewModel.SetActiveRenderTabId(tabId);
                _tabs[tabId] = view.MainTabViewModel;
            }
            else if (tabIdToReplace.HasValue)
            {
                view = NewViewerTab(tabIdToReplace.Value);
                var activeTabId = _pilotServices.TabServiceProvider.GetActiveTabPageId();
                view.MainTabViewModel.SetIsTabActive(activeTabId == tabIdToReplace, activeTabId);
                _pilotServices.TabServiceProvider.UpdateTabPageContent(tabIdToReplace.Value, TITLE, view);
                view.MainTabViewModel.SetActiveRenderTabId(tabIdToReplace.Value);
                _tabs[tabIdToReplace.Value] = view.MainTabViewModel;
            }
            else
            {
                var activeTabId = _pilotServices.TabServiceProvider.GetActiveTabPageId();
                view = NewViewerTab(activeTabId);
                _pilotServices.TabServiceProvider.UpdateActiveTabPageTitle(TITLE);
                _pilotServices.TabServiceProvider.UpdateActiveTabPageContent(view);
                view.MainTabViewModel.SetActiveRenderTabId(activeTabId);
                _tabs[activeTabId] = view.MainTabViewModel;
            }

            _openedTabsListener.OnTabOpened(view.MainTabViewModel.Id);
            
            // A null or empty project id leaves the tab without a project; restore passes null
            // when the saved state does not parse.
            if (projectId.HasValue && projectId.Value != Guid.Empty) 
                view.MainTabViewModel.OpenProject(projectId.Value);

            return view.MainTabViewModel;
        }

        /// <summary>
        /// Each tab gets its own view model but shares FilesInUseContainer, the image storage and
        /// the coordination model updater with every other tab. Each also receives a reference to
        /// this extension.
        /// </summary>
        private MainTabView NewViewerTab(Guid tabId)
        {
            return new()
            {
                MainTabViewModel = new(tabId, _bimServices, _pilotServices, FilesInUseContainer, _imageStorage, _coordinationModelUpdater, this)
            };
        }

        #endregion

        #region IHotKey

        public void AssignHotKeys(IHotKeyCollection hotKeyCollection)
        {
            hotKeyCollection.Add(Key.B, ModifierKeys.Control, COMMAND_NAME);
        }


        /// <summary>
        /// Picks the coordination model from the selection. It is either the single selected object
        /// when that object is a coordination model, or the parent of a single selected model part.
        /// Anything else, including a multi-selection, opens an empty viewer in a new tab.
        /// </summary>
        public async void OnHotKeyPressed(string commandId, ObjectsViewContext context)
        {
            if (commandId != COMMAND_NAME)
                return;

            var selectedObject = context.SelectedObjects.Count() == 1 ? context.SelectedObjects.First() : null;

            
            var coordinationModel = selectedObject is not null && selectedObject.Type.Name == "bim_coordinationModel"
                ? context.SelectedObjects.First()
                : null;
            
            if (selectedObject is not null && BimSystemTypeNames.AllModelParts().Any(x => selectedObject.Type.Name == x))
            {
                // The parent is fetched on the context dispatcher. If the parent is not a
                // coordination model the result falls back to null, so a part outside a
                // coordination model opens an empty tab.
                var modelPart = await _pilotServices.Repository.GetObjectAsync(selectedObject.ParentId, _contextThreadDispatcher);
                coordinationModel = modelPart.Type.Name == "bim_coordinationModel" ? modelPart : null;
            }
            
            if (coordinationModel is null)
            {
                NewBimViewerTab(true);
                return;
            }

            // The task is not awaited. When a tab already shows the model, that tab is activated
            // before this call returns; otherwise the project load may continue after the handler
            // has returned.
            ActivateOrCreateTabAsync(coordinationModel);
        }

        #endregion
        #region IHandle
        /// <summary>
        /// On unload, each tab's popups are hidden before its view model is disposed. The
        /// dictionary is then emptied, so later events find no tabs.
        /// </summary>
        public void Handle(UnloadedEventArgs message)
        {
            foreach (var tab in _tabs.Values)
            {
                tab.RenderViewerViewModel.PopupsController.HidePopups();
                tab.Dispose();
            }

            _tabs.Clear();
        }

        /// <summary>
        /// Tabs this extension does not own are ignored; an owned tab gets the same teardown as on
        /// unload, and its entry is removed.
        /// </summary>
        public void Handle(CloseTabEventArgs message)
        {
            if (!_tabs.TryGetValue(message.TabId, out var tab)) 
                return;

            tab.RenderViewerViewModel.PopupsController.HidePopups();
            tab.Dispose();
            _tabs.Remove(message.TabId);
        }

        /// <summary>
        /// Every tab is told whether it is the active one; only the tab whose id equals ActiveTabId
        /// gets true.
        /// </summary>
        public void Handle(ActiveTabChangedEventArgs message)
        {
            if (!_tabs.Any())
                return;

            foreach (var pair in _tabs)
                pair.Value.SetIsTabActive(pair.Key == message.ActiveTabId, message.ActiveTabId);
        }

        /// <summary>
        /// The undock handle from the host is passed to the view model; events for tab ids not in
        /// _tabs do nothing.
        /// </summary>
        public void Handle(TabUndockedEventArgs message)
        {
            if (_tabs.TryGetValue(message.TabId, out var tab))
                tab.OnUndocked(message.Handle);
        }

        public void Handle(TabDockedEventArgs message)
        {
            if (_tabs.TryGetValue(message.TabId, out var tab))
                tab.OnDocked();
        }

        #endregion

        #region ITabStateHandler

        /// <summary>
        /// The saved state is the tab's coordination model id as text. When no model is open the
        /// nullable id gives an empty string, which restore treats as "no project".
        /// </summary>
        public bool TrySaveTabState(Guid tabId, out Guid extensionId, out string state, out string tabTitle)
        {
            if (_tabs.TryGetValue(tabId, out var tab))
            {
                extensionId = TabsStateSerializationId;
                state = tab?.CoordinationModelId.ToString();
                tabTitle = TITLE;
                return true;
            }
            extensionId = Guid.Empty;
            state = null;
            tabTitle = null;
            return false;
        }

        public bool TryAddTabAndRestoreState(Guid extensionId, string state, Guid tabId)
        {
            if (extensionId != TabsStateSerializationId)
                return false;
            // An empty string or text that is not a GUID gives null, so the tab is rebuilt without
            // a project. A valid GUID string reopens that coordination model.
            Guid? projectId = string.IsNullOrEmpty(state) || !Guid.TryParse(state, out var parsedId) ? null : parsedId;
            // Fills the host's existing tab tabId in place rather than opening a new one, and
            // always returns true for this extension's state.
            NewBimViewerTab(false, tabId, projectId);
            return true;
        }

        #endregion

        #region IModelManager

        /// <summary>
        /// Collects the viewer of every tab whose coordination model id equals modelId. Tabs
        /// without a model are skipped, so an unknown id yields an empty list rather than null.
        /// </summary>
        public IEnumerable<IModelViewer> GetViewers(Guid modelId)
        {
            var result = new List<IModelViewer>();

            foreach (var tab in _tabs.Values)
            {
                if (tab.CoordinationModelId?.Equals(modelId) ?? false)
                {
                    IModelViewer viewer = tab.GetViewer();
                    result.Add(viewer);
                }
            }

            return result;
        }

        public event EventHandler<ModelEventArgs> ModelOpened;

        public event EventHandler<ModelEventArgs> ModelLoaded;
        
        public event EventHandler<ModelEventArgs> ModelClosed;

        /// <summary>
        /// These raise the manager events on the calling thread; with no subscriber they do
        /// nothing.
        /// </summary>
        public void OnModelOpened(IModelViewer modelViewer)
        {
            ModelOpened?.Invoke(this, new ModelEventArgs(modelViewer));
        }

        public void OnModelLoaded(IModelViewer modelViewer)
        {
            ModelLoaded?.Invoke(this, new ModelEventArgs(modelViewer));
        }
        
        public void OnModelClosed(IModelViewer modelViewer)
        {
            ModelClosed?.Invoke(this, new ModelEventArgs(modelViewer));
        }
        
        #endregion

        #region IModelStorageProvider

        /// <summary>
        /// Each call creates a new storage for the model id from the repository and file provider;
        /// nothing is cached here.
        /// </summary>
        public IModelStorage GetStorage(Guid modelId)
        {
            return new ModelStorage(_pilotServices.Repository, _pilotServices.FileProvider, modelId);
        }

        #endregion

        #region ICollisionJournalProvider

        /// <summary>
        /// Like GetStorage, each call builds a new journal object for the given id.
        /// </summary>
        public ICollisionJournal GetJournal(Guid journalId)
        {
            return new CollisionJournal(_pilotServices.Repository, _pilotServices.FileProvider, journalId);
        }

        #endregion
    }
}
