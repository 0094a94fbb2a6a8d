/*
 * Keeps the application's document tabs in docking panes, restores the saved tab list at startup
 * and saves it again when the main window hides or minimizes. Every new tab is made the same way:
 * a TabView is created, registered with the host view through AddTab, and then given a
 * TabViewModel built from the shared collaborators held here. Navigation requests either reuse a
 * tab whose content accepts the target or open a new one. SetTabHostView must run before Init, the
 * commands or the tab methods, because they dereference _tabHostView, _tabProvider or
 * _comparatorManager. IsLoading blocks saving while a restore is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Behaviors;
using Welletec.Pilot.XpsRender.Signatures;
using Microsoft.Practices.Prism.Commands;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.Client.Services.UnsavedChangesService;
using StandardTabType = Welletec.Pilot.SDK.StandardTabType;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;
using ReconnectBeginEventArgs = Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Common.ReconnectBeginEventArgs;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Serves as tab navigation provider, tabs service and changes provider over one host view, and
    /// receives ReconnectBeginEventArgs through the event aggregator it subscribes to in the
    /// constructor.
    /// </summary>
    public class TabHostViewModel : PropertyChangedBase, ITabNavigationProvider, ITabsService, IChangesProvider, Welletec.Pilot.SDK.IHandle<ReconnectBeginEventArgs>, IDisposable
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly IStatusBar _statusBar;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILongProcessDialogManager _longProcessDialogManager;
        /// <summary>
        /// Not readonly because Reconnect replaces it. Tabs created afterwards get the new manager,
        /// while existing tabs keep the one they were built with.
        /// </summary>
        private IMultiSelectManager _multiSelectManager;
        /// <summary>
        /// Null until SetTabHostView runs. Among the public members, only GetActiveTabHandle checks
        /// for null before using it.
        /// </summary>
        private ITabHostView _tabHostView;
        private ICompareManager _comparatorManager;
        /// <summary>
        /// Built in SetTabHostView around this host and passed to every TabViewModel created here.
        /// </summary>
        private TabProvider _tabProvider;

        private readonly DelegateCommand _addNewTabCommand;
        private readonly DelegateCommand _closeCurrentTabCommand;
        /// <summary>
        /// True while LoadTabState recreates saved tabs. SaveTabState returns early while it is
        /// set, so a half-restored layout is not written over the saved one.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Lets EnableTabsStateSerializing attach the main-window handlers only once.
        /// </summary>
        private bool _isSubscribedOnClosed;

        public TabHostViewModel(IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager, IStatusBar statusBar,
            IEventAggregator eventAggregator, ILongProcessDialogManager longProcessDialogManager)
        {
            _viewModelContext = viewModelContext;
            _multiSelectManager = multiSelectManager;
            _statusBar = statusBar;
            _eventAggregator = eventAggregator;
            // Because the subscription starts in the constructor, Handle can be called before
            // SetTabHostView has supplied a view. Dispose removes the subscription.
            _eventAggregator.Subscribe(this);
            _longProcessDialogManager = longProcessDialogManager;
            // The lambdas read _tabHostView when the command executes, not when it is created, so
            // the commands work only once SetTabHostView has run.
            _addNewTabCommand = new DelegateCommand(() => AddNewTab(_tabHostView.GetMainDocumentPane()));
            _closeCurrentTabCommand = new DelegateCommand(() => _tabHostView.CloseActiveTab());
        }

        public ICommand AddNewTabCommand {get { return _addNewTabCommand; }}

        public ICommand CloseCurrentTabCommand { get{return _closeCurrentTabCommand;} }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                // The change notification is raised on every set, even when the value is
                // unchanged.
                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }

        /// <summary>
        /// The handler is removed before it is added, so calling Init more than once still leaves
        /// only one AddNewTab subscription on the view.
        /// </summary>
        public void Init()
        {
            LoadTabState();
            _tabHostView.AddNewTabEvent -= AddNewTab;
            _tabHostView.AddNewTabEvent += AddNewTab;
        }

        /// <summary>
        /// Opens a blank tab in the pane that the view reports in the event arguments.
        /// </summary>
        private void AddNewTab(object sender, AddTabEventArgs e)
        {
            AddNewTab(e.LayoutDocumentPane);
        }

        public void NotifyOrgUnitChanged()
        {
            _tabHostView.NotifyOrgUnitChanged();
        }

        public void OnLocationChanged()
        {
            _tabHostView.OnLocationChanged();
        }

        /// <summary>
        /// Each call creates a new TabProvider. Tabs that already exist keep the provider they were
        /// given.
        /// </summary>
        public void SetTabHostView(ITabHostView tabHostViewView, ICompareManager compareManager)
        {
            _tabHostView = tabHostViewView;
            _tabProvider = new TabProvider(this);

            _comparatorManager = compareManager;
        }

        /// <summary>
        /// A reconnect started through the aggregator only lets the view prepare; the context and
        /// the multi-select manager are swapped later by Reconnect.
        /// </summary>
        public void Handle(ReconnectBeginEventArgs message)
        {
            _tabHostView.BeforeReconnect();
        }

        /// <summary>
        /// Runs in this order: prepare the view, reinitialize the new-tab dashboard service, swap
        /// the multi-select manager so that later tabs use it, then hand the new context to the
        /// view.
        /// </summary>
        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
            _tabHostView.BeforeReconnect();

            _viewModelContext.NewTabDashboardService.Initialize();
            _multiSelectManager = multiSelectManager;
            _tabHostView?.Reconnect(context, multiSelectManager);
        }

        /// <summary>
        /// Opens a blank tab titled Resources.NewTab, using the TabViewModel constructor that takes
        /// no navigation target.
        /// </summary>
        private void AddNewTab(LayoutDocumentPane clickedDocumentPane)
        {
            var content = new TabView();
            var docProvider = _tabHostView.AddTab(Resources.NewTab, content, clickedDocumentPane);
            var viewModel = new TabViewModel(_viewModelContext, _multiSelectManager, _comparatorManager, _tabProvider, _statusBar, this, docProvider, _longProcessDialogManager);
            content.ViewModel = viewModel;
        }

        /// <summary>
        /// Unless a new tab is forced, only the tabs of the given pane are tried. The first content
        /// view model that accepts the target through NavigateTo gets its tab activated; if none
        /// accepts, a new tab is opened for the target.
        /// </summary>
        private void AddNewTabOrUseExisting(LayoutDocumentPane clickedDocumentPane, NavigationTarget target, bool openNewTab)
        {
            if (openNewTab)
            {
                AddNewTab(clickedDocumentPane, target);
                return;
            }

            var tabView = clickedDocumentPane.Children
                .OfType<TabLayoutDocument>()
                .OrderBy(x => !x.IsActive)
                .Select(x => x.Content as TabView)
                .FirstOrDefault(t => t?.ViewModel?.ContentViewModel != null && t.ViewModel.ContentViewModel.NavigateTo(target));
            if (tabView != null)
            {
                _tabHostView.ActivateTabView(tabView, null);
            }
            else
            {
                var content = new TabView();
                var docProvider = _tabHostView.AddTab(Resources.NewTab, content, clickedDocumentPane);
                content.ViewModel = new TabViewModel(_viewModelContext, target, _multiSelectManager, _comparatorManager, _tabProvider, _statusBar, this, docProvider, _longProcessDialogManager);
            }
        }

        /// <summary>
        /// Returns the created TabView so that LoadTabState and GetStandardTab can choose which tab
        /// to activate.
        /// </summary>
        private TabView AddNewTab(LayoutDocumentPane clickedDocumentPane, NavigationTarget target)
        {
            var content = new TabView();
            var docProvider = _tabHostView.AddTab(Resources.NewTab, content, clickedDocumentPane);
            var viewModel = new TabViewModel(_viewModelContext, target, _multiSelectManager, _comparatorManager, _tabProvider, _statusBar, this, docProvider, _longProcessDialogManager);
            content.ViewModel = viewModel;
            return content;
        }

        /// <summary>
        /// Returns the new view model's Id, which callers later use to find the tab again by Id
        /// rather than by title.
        /// </summary>
        private Guid AddNewTab(LayoutDocumentPane clickedDocumentPane, FrameworkElement view, string title)
        {
            var content = new TabView();
            var docProvider = _tabHostView.AddTab(title, content, clickedDocumentPane);
            var viewModel = new TabViewModel(_viewModelContext, view, title, _multiSelectManager, _comparatorManager, _tabProvider, _statusBar, this, docProvider, _longProcessDialogManager);
            content.ViewModel = viewModel;
            content.FocusOnceLoaded();
            return viewModel.Id;
        }

        /// <summary>
        /// Reads the saved TabState. If it lists no tabs, only a documents explorer is opened.
        /// Otherwise each entry is recreated as an extension tab, or else as a standard tab by
        /// type, and its saved state is applied to it. Entries that produce no view are skipped.
        /// </summary>
        private void LoadTabState()
        {
            IsLoading = true;
            var tabState = new TabState();
            SettingsSerializer.Current.Restore(tabState);
            if (!tabState.TabsList.Tabs.Any())
            {
                AddNewTab(_tabHostView.GetMainDocumentPane(), NavigationTarget.NewDocumentsExplorer);
                IsLoading = false;
                return;
            }

            TabView activedTab = null;
            foreach (var tab in tabState.TabsList.Tabs)
            {
                var view = TryGetExtensionTab(tab) ?? GetStandardTab(tab.TabType);
                ApplyTabStateSafe(view, tab);
                // If several entries are flagged active, the check against null keeps the first of
                // them that produced a view.
                if (view != null && tab.IsActive && activedTab == null)
                    activedTab = view;
            }

            if (activedTab != null)
            {
                // IsLoading is cleared only in the activation callback, so SaveTabState keeps
                // returning early until the view reports that activation is done.
                _tabHostView.ActivateTabView(activedTab, () => {
                    IsLoading = false;
                });
            }
            else
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// The view can be null when the saved type is unknown or not allowed by the license, and a
        /// tab may have no content view model. In both cases the saved state is dropped.
        /// </summary>
        private void ApplyTabStateSafe(TabView tab, TabS state)
        {
            if (tab?.ViewModel == null || tab.ViewModel.ContentViewModel == null)
                return;

            tab.ViewModel.ContentViewModel.ApplyTabState(state);
        }

        /// <summary>
        /// Builds a new state in the order of the view's Tabs and replaces the saved settings with
        /// it. Documents without TabView content, or whose content returns no state, are left out,
        /// and each kept entry records whether its tab is active.
        /// </summary>
        private void SaveTabState()
        {
            if (IsLoading)
                return;
            var tabState = new TabState();
            foreach (LayoutDocument tab in _tabHostView.Tabs)
            {
                var contentViewModel = (tab.Content as TabView)?.ViewModel?.ContentViewModel;
                var state = contentViewModel?.GetTabState();
                if (state != null)
                {
                    state.IsActive = tab.IsActive;
                    tabState.TabsList.Tabs.Add(state);
                }
            }
            SettingsSerializer.Current.Save(tabState);
        }

        /// <summary>
        /// Wraps the id in a navigation target and lets an existing tab handle it when one accepts.
        /// </summary>
        public void ShowObject(Guid objectId)
        {
            ShowObjectOnTab(new NavigationTarget(objectId));
        }

        public void ShowObjectOnTab(NavigationTarget target)
        {
            ShowObjectOnTab(target, false);
        }

        /// <summary>
        /// Brings the main window forward first. When there is no annotation, or the annotation has
        /// an explicit version, the target goes to a reused or new tab in the main pane. An
        /// annotation with Version -1 instead replaces the view model of the active tab in place,
        /// keeping its layout document. Nothing happens if that tab's content is not a TabView.
        /// </summary>
        public void ShowObjectOnTab(NavigationTarget target, bool openNewTab)
        {
            System.Windows.Application.Current.MainWindow.Activate();
            MainWindowHelper.ActivateMainWindow();
            if (target.AnnotationId == Guid.Empty)
            {
                AddNewTabOrUseExisting(_tabHostView.GetMainDocumentPane(), target, openNewTab);
            }
            else if (target.Version != -1)
            {
                AddNewTabOrUseExisting(_tabHostView.GetMainDocumentPane(), target, openNewTab);
            }
            else
            {
                var tabLayoutDocument = _tabHostView.GetActiveTabLayoutDocument();
                if (tabLayoutDocument.Content is TabView tabView)
                    tabView.ViewModel = new TabViewModel(_viewModelContext, target, _multiSelectManager, _comparatorManager, _tabProvider, _statusBar, this, tabLayoutDocument, _longProcessDialogManager);
            }
        }

        /// <summary>
        /// A null time becomes -1 ticks; otherwise the DateTime's Ticks are used, for example one
        /// tick past DateTime.MinValue gives 1. A new comparison tab is always opened, in a new or
        /// the closest document pane.
        /// </summary>
        public void AddNewTabForComparing(Tuple<Guid, DateTime?> historyTuple)
        {
            var time = historyTuple.Item2?.Ticks ?? -1;
            var target = new NavigationTarget(historyTuple.Item1, time)
                             {Type = NavTargetType.Compare};

            AddNewTab(_tabHostView.AddNewOrGetClosestLayoutDocumentPane(), target);
        }

        public void ActivateTabRelativelyAnother(ITab fromTab, ITab toTab)
        {
            _tabHostView.ActivateTabRelativelyAnother(fromTab, toTab);
        }

        public void ShowNavigator()
        {
            _tabHostView.ShowNavigator();
        }

        /// <summary>
        /// The new page opens in the pane that holds the active tab, rather than in the main pane.
        /// </summary>
        public void ShowOpenSpaceTabPage(FrameworkElement view, string title)
        {
            LayoutDocumentPane currentPane = _tabHostView.GetActiveTabLayoutDocument().Parent as LayoutDocumentPane;
            AddNewTab(currentPane, view, title);
        }

        /// <summary>
        /// Does nothing when no document matches the title.
        /// </summary>
        public void ActivateTabPage(string title)
        {
            var docContent = _tabHostView.GetTabLayoutDocument(title, false);
            if (docContent == null)
                return;

            docContent.IsActive = true;
        }

        /// <summary>
        /// Only the first tab whose view model Id matches is activated; the loop stops there.
        /// </summary>
        public void ActivateTabPage(Guid tabId)
        {
            foreach (var tab in _tabHostView.GetLayoutDocuments())
            {
                if (tab.Content is TabView tabView && tabView.ViewModel.Id == tabId)
                {
                    tab.IsActive = true;
                    break;
                }
            }
        }

        /// <summary>
        /// The Select is deferred, so the titles are read when the caller enumerates the result,
        /// not when this method returns.
        /// </summary>
        public IEnumerable<string> GetTabPageTitles()
        {
            return _tabHostView.GetLayoutDocuments().Select(d => d.Title);
        }

        public string GetActiveTabPageTitle()
        {
            return _tabHostView.GetActiveTabLayoutDocument().Title;
        }

        /// <summary>
        /// Returns Guid.Empty when there is no active document or its content is not a TabView.
        /// </summary>
        public Guid GetActiveTabId()
        {
            if (_tabHostView.GetActiveTabLayoutDocument()?.Content is TabView tab)
                return tab.ViewModel.Id;
            return Guid.Empty;
        }

        public TabView GetActiveTab()
        {
            return _tabHostView.GetActiveTabLayoutDocument()?.Content as TabView;
        }

        /// <summary>
        /// Returns the content view model of the first tab, in layout order, that is a T, or
        /// default(T) if there is none. The cast goes through object because T is unconstrained.
        /// </summary>
        public T GetOpenedTab<T>()
        {
            var result = default(T);
            foreach (var tab in _tabHostView.GetLayoutDocuments())
            {
                if (tab.Content is TabView tabView)
                {
                    if (tabView.ViewModel.ContentViewModel is T)
                    {
                        result = (T) (object) tabView.ViewModel.ContentViewModel;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the SDK tab types onto the client's TabType values, for example Documents to
        /// TabType.Document. Any SDK value not listed is ignored.
        /// </summary>
        public void OpenStandardTab(StandardTabType tabType)
        {
            switch (tabType)
            {
                case StandardTabType.Documents:
                    OpenStandardTab(TabType.Document);
                    break;
                case StandardTabType.Reports:
                    OpenStandardTab(TabType.Reports);
                    break;
                case StandardTabType.Chats:
                    OpenStandardTab(TabType.Chats);
                    break;
                case StandardTabType.XpsMerger:
                    OpenStandardTab(TabType.XpsMerger);
                    break;
                case StandardTabType.NextTask:
                    OpenStandardTab(TabType.NextTask);
                    break;
                case StandardTabType.Calendar:
                    OpenStandardTab(TabType.Calendar);
                    break;
            }
        }

        /// <summary>
        /// Always opens a fresh tab through GetStandardTab, without checking for an existing one,
        /// and activates it. If the license blocks the type, no tab is opened.
        /// </summary>
        public void OpenStandardTab(TabType tabType)
        {
            var view = GetStandardTab(tabType);
            if (view != null)
            {
                _tabHostView.ActivateTabView(view, () => { IsLoading = false; });
            }
        }


        /// <summary>
        /// Returns the localized title of the new tab, not an identifier for it.
        /// </summary>
        public string OpenNewTabPage(bool isInOtherPane = false)
        {
            var pane = _tabHostView.GetMainDocumentPane();
            if (isInOtherPane)
            {
                pane = _tabHostView.AddNewOrGetClosestLayoutDocumentPane();
            }

            AddNewTab(pane);
            return Resources.NewTab;
        }

        /// <summary>
        /// The returned Id can later be passed to ActivateTabPage, UpdateTabPageContent or
        /// UpdateTabPageTitle.
        /// </summary>
        public Guid OpenTabPage(string title, FrameworkElement view, bool isInOtherPane = false)
        {
            var pane = _tabHostView.GetMainDocumentPane();
            if (isInOtherPane)
            {
                pane = _tabHostView.AddNewOrGetClosestLayoutDocumentPane();
            }
            return AddNewTab(pane, view, title);
        }

        /// <summary>
        /// Does nothing when no document matches the title.
        /// </summary>
        public void CloseTabPage(string title)
        {
            var tabPage = _tabHostView.GetTabLayoutDocument(title, true);
            if (tabPage == null)
                return;

            tabPage.Close();
        }

        /// <summary>
        /// Replaces the whole view model but carries over the old Id, so lookups by Id still find
        /// the tab. If the old view model is null, null is passed as the Id.
        /// </summary>
        public void UpdateTabPageContent(string oldTitle, string newTitle, FrameworkElement view)
        {
            var tabPage = _tabHostView.GetTabLayoutDocument(oldTitle, true);
            if (!(tabPage?.Content is TabView tabView))
                return;

            var viewModel = new TabViewModel(_viewModelContext, view, newTitle, _multiSelectManager, _comparatorManager, _tabProvider, _statusBar, this, tabPage, _longProcessDialogManager, tabView.ViewModel?.Id);
            tabView.ViewModel = viewModel;
        }

        /// <summary>
        /// Passes tabId explicitly, so the tab keeps the Id it was found by.
        /// </summary>
        public void UpdateTabPageContent(Guid tabId, string title, FrameworkElement view)
        {
            var tabPage = _tabHostView.GetTabLayoutDocument(tabId);
            if (!(tabPage?.Content is TabView tabView))
                return;

            var viewModel = new TabViewModel(_viewModelContext, view, title, _multiSelectManager, _comparatorManager, _tabProvider, _statusBar, this, tabPage, _longProcessDialogManager, tabId);
            tabView.ViewModel = viewModel;
        }

        /// <summary>
        /// The title is changed only for documents whose content is a TabView.
        /// </summary>
        public void UpdateTabPageTitle(Guid tabId, string title)
        {
            var tabPage = _tabHostView.GetTabLayoutDocument(tabId);
            if (!(tabPage?.Content is TabView))
                return;

            tabPage.Title = title;
        }

        /// <summary>
        /// Keeps the active document's current title and the old view model's Id.
        /// </summary>
        public void UpdateActiveTabPageContent(FrameworkElement view)
        {
            var tabPage = _tabHostView.GetActiveTabLayoutDocument();
            if (!(tabPage?.Content is TabView tabView))
                return;

            var viewModel = new TabViewModel(_viewModelContext, view, tabPage.Title, _multiSelectManager, _comparatorManager, _tabProvider, _statusBar, this, tabPage, _longProcessDialogManager, tabView.ViewModel?.Id);
            tabView.ViewModel = viewModel;
        }

        /// <summary>
        /// Starts with the window handle that hosts the active tab. It then looks for a floating
        /// document window whose root TabView is hosted by that same handle and, if it finds one,
        /// returns that floating window's own handle. IntPtr.Zero means there is no view, no active
        /// TabView or no HwndSource.
        /// </summary>
        public IntPtr GetActiveTabHandle()
        {
            var result = IntPtr.Zero;
            if (_tabHostView == null)
                return IntPtr.Zero;

            if (_tabHostView.GetActiveTabLayoutDocument()?.Content is TabView tabView)
            {
                if (PresentationSource.FromVisual(tabView) is HwndSource hwndsource)
                    result = hwndsource.Handle;
            }

            foreach (var childWindow in System.Windows.Application.Current.Windows)
            {
                var isWindow = childWindow as Window;
                if (!(isWindow is LayoutDocumentFloatingWindowControl floatingWindowControl))
                    continue;
                if (!(floatingWindowControl.Model is LayoutDocumentFloatingWindow floatingWindow))
                    continue;
                if (!(floatingWindow.RootDocument?.Content is TabView tabViewControl))
                    continue;
                if (!(PresentationSource.FromVisual(tabViewControl) is HwndSource hwndsource)
                    || hwndsource.Handle != result)
                    continue;

                // If the floating window has no HwndSource, the loop stops and the handle found
                // for the tab is kept.
                hwndsource = PresentationSource.FromVisual(isWindow) as HwndSource;
                if (hwndsource == null)
                    break;
                result = hwndsource.Handle;
                break;
            }

            return result;
        }

        public void UpdateActiveTabPageTitle(string title)
        {
            var tabPage = _tabHostView.GetActiveTabLayoutDocument();
            if (tabPage == null)
            {
                return;
            }

            tabPage.Title = title;
        }

        /// <summary>
        /// Saves the tab state on every call as a side effect. Reports changes only when a view
        /// exists and it says not all tabs can be closed.
        /// </summary>
        public bool HasChanges()
        {
            SaveTabState();
            return _tabHostView != null && !_tabHostView.CanCloseAllTabs();
        }

        /// <summary>
        /// Unhooks the window handlers and the aggregator, saves the comparison preferences,
        /// detaches the add-tab handler and disposes the view. This requires SetTabHostView to have
        /// run, because _comparatorManager and _tabHostView are not checked for null.
        /// </summary>
        public void Dispose()
        {
            var window = System.Windows.Application.Current?.MainWindow;
            if (window != null)
            {
                window.IsVisibleChanged -= MainWindowOnIsVisibleChanged;
                window.StateChanged -= MainWindowOnStateChanged;
            }

            _eventAggregator.Unsubscribe(this);
            _comparatorManager.SavePreferences();
            _tabHostView.AddNewTabEvent -= AddNewTab;
            _tabHostView.Dispose();
        }

        /// <summary>
        /// Handles only Extension entries. The extension id is the first item of the saved
        /// selection; when the selection is missing or that item is the default value, no tab is
        /// created.
        /// </summary>
        private TabView TryGetExtensionTab(TabS tabState)
        {
            if (tabState.TabType != TabType.Extension) return null;
            var extensionId = tabState.Selection?.List.FirstOrDefault() ?? default;
            if (extensionId == default) return null;

            var pane = _tabHostView.GetMainDocumentPane();
            var extensionHost = new ExtensionLoadingTab();
            // This is the new tab's view model Id, not the extension id. Loading receives both,
            // together with the saved Tag, while the tab shows a loading placeholder.
            var extentionId = AddNewTab(pane, extensionHost, tabState.Title);
            extensionHost.LoadExtensionTab(_viewModelContext, extensionId, tabState.Tag, extentionId);

            // Looks the tab up again by its Id so that the TabView can be returned to
            // LoadTabState.
            foreach (var tab in _tabHostView.GetLayoutDocuments())
            {
                if (tab.Content is TabView tabView && tabView.ViewModel.Id == extentionId)
                    return tabView;
            }
            return null;
        }

        /// <summary>
        /// Opens a new tab in the main pane for each known type. Search, DraftSearch and Calendar
        /// open only when the license features are Complete or NoDraftsAbility, and any other type,
        /// Extension included, yields null.
        /// </summary>
        private TabView GetStandardTab(TabType tabType)
        {
            var clientFunctionalPermittedByLicense = _viewModelContext.Context.GetClientFeatures();
            TabView tabView = null;
            switch (tabType)
            {
                case TabType.Document:
                    tabView = AddNewTab(_tabHostView.GetMainDocumentPane(), NavigationTarget.NewDocumentsExplorer);
                    break;
                // The report explorer saves its tab as ReportExplorer.
                case TabType.ReportExplorer:
                case TabType.Reports:
                    tabView = AddNewTab(_tabHostView.GetMainDocumentPane(), NavigationTarget.NewReportsTab);
                    break;
                case TabType.Chats:
                    tabView = AddNewTab(_tabHostView.GetMainDocumentPane(), NavigationTarget.NewChatsTab);
                    break;
                // The draft search saves its tab as DraftSearch.
                case TabType.DraftSearch:
                case TabType.Search:
                    if (clientFunctionalPermittedByLicense == ClientFeatures.Complete ||
                        clientFunctionalPermittedByLicense == ClientFeatures.NoDraftsAbility)
                    {
                        tabView = AddNewTab(_tabHostView.GetMainDocumentPane(), NavigationTarget.NewDraftSearchTab);
                    }
                    break;
                case TabType.XpsMerger:
                    tabView = AddNewTab(_tabHostView.GetMainDocumentPane(), NavigationTarget.NewXpsMergerTab);
                    break;
                case TabType.Calendar:
                    if (clientFunctionalPermittedByLicense == ClientFeatures.Complete ||
                        clientFunctionalPermittedByLicense == ClientFeatures.NoDraftsAbility)
                    {
                        tabView = AddNewTab(_tabHostView.GetMainDocumentPane(), NavigationTarget.WorkingDaysCalendarTab);
                    }
                    break;
                case TabType.NextTask:
                    tabView = AddNewTab(_tabHostView.GetMainDocumentPane(), NavigationTarget.NewNextTaskTab);
                    break;
            }

            return tabView;
        }

        /// <summary>
        /// If the main window does not exist yet, the flag stays false, so a later call can still
        /// attach the handlers.
        /// </summary>
        public void EnableTabsStateSerializing()
        {
            if(_isSubscribedOnClosed)
                return;

            var window = System.Windows.Application.Current?.MainWindow;
            if (window == null)
                return;

            window.IsVisibleChanged += MainWindowOnIsVisibleChanged;
            window.StateChanged += MainWindowOnStateChanged;
            _isSubscribedOnClosed = true;
        }

        /// <summary>
        /// On minimize, the save is queued at Background priority, so it runs after the UI thread's
        /// higher-priority work has finished.
        /// </summary>
        private void MainWindowOnStateChanged(object sender, EventArgs e)
        {
            var window = sender as Window;

            if (window == null)
                return;

            if (window.WindowState == WindowState.Minimized)
            {
                _viewModelContext.DialogService.UiThreadDispatcher.BeginInvoke(new Action(SaveTabState), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Saves only when the window becomes hidden; becoming visible does nothing. The save is
        /// deferred in the same way as on minimize.
        /// </summary>
        private void MainWindowOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool isVisible)
            {
                if (!isVisible)
                {
                    _viewModelContext.DialogService.UiThreadDispatcher.BeginInvoke(new Action(SaveTabState), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }
    }
}
