/*
 * Adapts an AvalonDock docking manager and its document pane group to the ITabHostView contract,
 * wrapping each TabView in a TabLayoutDocument. It keeps a snapshot of the group's panes,
 * subscribed to their child changes, and refreshes the snapshot when the group itself changes.
 * After each change it recomputes whether tabs may close or float, then defers docked/undocked
 * detection to the dispatcher. It also relays activation, closing, reconnect and location
 * notifications to each tab's view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace Welletec.Pilot.Client
{
    internal class TabHostViewImpl : ITabHostView, IDisposable
    {
        private readonly LayoutDocumentPaneGroup _layoutDocumentPaneGroup;
        private readonly DockingManager _tabDockingManager;
        private bool _isDisposed;
        /// <summary>
        /// Ids of tabs that have had OnUndocked called and not yet OnDocked, so each transition is
        /// reported once per move.
        /// </summary>
        private readonly HashSet<Guid> _undockedTabs = new HashSet<Guid>();
        /// <summary>
        /// Snapshot of the group's panes, which holds the ChildrenCollectionChanged subscriptions;
        /// it is replaced whenever the group's children change.
        /// </summary>
        private List<ILayoutDocumentPane> _listOfLayoutDocumentPanes;

        /// <summary>
        /// Forwards subscribers straight to the docking manager's add-button event; this class adds
        /// no handling of its own.
        /// </summary>
        public event EventHandler<AddTabEventArgs> AddNewTabEvent
        {
            add => _tabDockingManager.OnPushAddButton += value;
            remove => _tabDockingManager.OnPushAddButton -= value;
        }

        public TabHostViewImpl(LayoutDocumentPaneGroup layoutDocumentPaneGroup, DockingManager tabDockingManager)
        {
            _layoutDocumentPaneGroup = layoutDocumentPaneGroup;
            _tabDockingManager = tabDockingManager;

            // The snapshot must be taken before SubscribeToChangesInDocumentPanes, which iterates
            // it.
            _listOfLayoutDocumentPanes = layoutDocumentPaneGroup.Children.ToList();

            SubscribeToChangesInDocumentPanes();
            layoutDocumentPaneGroup.ChildrenCollectionChanged += OnLayoutDocumentPaneGroupChanged;

            tabDockingManager.DocumentClosing += OnDocumentClosing;
            tabDockingManager.DocumentClosed += OnDocumentClosed;
            tabDockingManager.ActiveContentChanged += TabDockingManagerOnActiveContentChanged;
        }

        /// <summary>
        /// Counts every LayoutDocument in the layout, including those whose content is not a
        /// TabView, unlike Tabs.
        /// </summary>
        public int TabsCount => _tabDockingManager.Layout.Descendents().OfType<LayoutDocument>().Count();

        /// <summary>
        /// Returns the first document with the given title and activity state, or null.
        /// </summary>
        public TabLayoutDocument GetTabLayoutDocument(string title, bool isActive)
        {
            return _tabDockingManager.Layout.Descendents()
                .OfType<TabLayoutDocument>()
                .FirstOrDefault(p => p.Title == title && p.IsActive == isActive);
        }

        public TabLayoutDocument GetTabLayoutDocument(Guid tabId)
        {
            return _tabDockingManager.Layout.Descendents()
                .OfType<TabLayoutDocument>()
                .FirstOrDefault(p => p.Content is TabView tabView && tabView.ViewModel?.Id == tabId);
        }

        public TabLayoutDocument GetActiveTabLayoutDocument()
        {
            return _tabDockingManager.Layout.Descendents()
                .OfType<TabLayoutDocument>()
                .FirstOrDefault(p => p.IsActive);
        }

        public void NotifyOrgUnitChanged()
        {
            GetViewModelCollection().ForEach(vm => vm.NotifyOrgUnitChanged());
        }

        public void OnLocationChanged()
        {
            GetViewModelCollection().ForEach(vm => vm.OnLocationChanged());
        }

        public LayoutDocumentPane GetMainDocumentPane()
        {
            // Assumes the group has at least one child and that it is a LayoutDocumentPane; First
            // and the cast throw otherwise.
            return (LayoutDocumentPane)_layoutDocumentPaneGroup.Children.First();
        }

        public ITabTitleChangeProvider AddTab(string title, TabView tabView, LayoutDocumentPane clickedDocumentPane)
        {
            // After Dispose, adding tabs is refused.
            if (_isDisposed)
                throw new ObjectDisposedException($"{nameof(AddTab)}() => TabView has been already disposed");

            var tab = new TabLayoutDocument(tabView, null, title, string.Empty);
            clickedDocumentPane.Children.Add(tab);
            // Activation is queued on the dispatcher so it runs after the tab has been added to
            // the pane; the tab is returned before it becomes active.
            clickedDocumentPane.Dispatcher.RunAsync(() =>
            {
                tab.IsActive = true;
                _tabDockingManager.UpdateLayout();
            }, DispatcherPriority.Normal);

            return tab;
        }

        public LayoutDocumentPane AddNewOrGetClosestLayoutDocumentPane()
        {
            var newLayoutDocumentPane = new LayoutDocumentPane();

            // With two or more panes, the pane next to the one showing the most recently activated
            // tab is reused; with zero or one pane, a new pane is appended.
            if (_layoutDocumentPaneGroup.Children.Count > 1)
            {
                var lastTab = GetLastOpenedTabLayoutDocument();

                for (int i = 0; i < _layoutDocumentPaneGroup.Children.Count; i++)
                {
                    var layout = _layoutDocumentPaneGroup.Children[i] as LayoutDocumentPane;

                    // Example: with three panes and the last active tab selected in pane 2,
                    // ElementAtOrDefault(3) is null, so pane 1 is returned; if it were in pane 0,
                    // pane 1 would be returned.
                    if (layout != null && layout.SelectedContent.Equals(lastTab))
                        return (_layoutDocumentPaneGroup.Children.ElementAtOrDefault(i + 1) ?? _layoutDocumentPaneGroup.Children.ElementAt(i - 1)) as LayoutDocumentPane;
                }

                // Reached when no pane's selected content is the last activated tab.
                return _layoutDocumentPaneGroup.Children.OfType<LayoutDocumentPane>().FirstOrDefault();
            }
            else
            {
                _layoutDocumentPaneGroup.Children.Add(newLayoutDocumentPane);
                return newLayoutDocumentPane;
            }
        }

        public IEnumerable<TabLayoutDocument> GetLayoutDocuments()
        {
            var layoutDocuments = new List<TabLayoutDocument>();
            foreach(var pane in _listOfLayoutDocumentPanes)
            {
                // Reads the cached pane snapshot; Cast throws if any pane holds a child that is
                // not a TabLayoutDocument.
                layoutDocuments.AddRange(pane.Children.Cast<TabLayoutDocument>());
            }
            return layoutDocuments;
        }

        public void ActivateTabRelativelyAnother(ITab fromTab, ITab toTab)
        {
            ILayoutDocumentPane fromPane = null;
            ILayoutDocumentPane toPane = null;

            foreach (var pane in _layoutDocumentPaneGroup.Children)
            {
                if (pane.Children.Contains((ILayoutElement)fromTab))
                    fromPane = pane;
                if (pane.Children.Contains((ILayoutElement)toTab))
                    toPane = pane;
            }

            // Activation only happens when the two tabs are in different panes; if neither tab is
            // found, both panes are null and nothing happens.
            if (fromPane != toPane)
            {
                _tabDockingManager.GetLayoutItemFromModel((TabLayoutDocument)toTab).ActivateCommand.Execute(null);
            }
        }

        public void ShowNavigator()
        {
            _tabDockingManager.ShowNavigatorWindow();
        }

        /// <summary>
        /// Builds a new list on each access from documents whose content is a TabView.
        /// </summary>
        public List<LayoutDocument> Tabs => _tabDockingManager.Layout.Descendents().OfType<LayoutDocument>()
            .Where(v => v.Content is TabView).ToList();

        public void ActivateTabView(TabView tabViewToAcivate, Action onComplete = null)
        {
            var layoutDocument = Tabs.FirstOrDefault(x => x.Content == tabViewToAcivate);
            if (layoutDocument != null)
            {
                // Activation is queued at Background priority, and onComplete runs only after it;
                // if the view is not found, onComplete is never called.
                _tabDockingManager.Dispatcher.RunAsync(() =>
                {
                    _tabDockingManager.ActiveContent = layoutDocument;
                    onComplete?.Invoke();
                }, DispatcherPriority.Background);
            }
        }

        public bool CanCloseAllTabs()
        {
            // Every tab must agree to close; a tab without a view model or content view model
            // counts as false. The callback lets a view model bring its tab to the front, for
            // example before asking the user. With no tabs the result is true.
            return Tabs.All(tab => ((TabView)tab.Content)?.ViewModel?.ContentViewModel?.CanClose(() => _tabDockingManager.ActiveContent = tab) ?? false);
        }

        public void OnDocumentClosed(object sender, DocumentClosedEventArgs documentClosedEventArgs)
        {
            var tabView = documentClosedEventArgs.Document.Content as TabView;
            if (tabView != null)
            {
                // Clears the view model and detaches it, then drops the document's content and
                // parent so the closed document no longer references the view.
                tabView.ViewModel.Clear(true);
                tabView.ViewModel = null;
            }

            documentClosedEventArgs.Document.Content = null;
            documentClosedEventArgs.Document.Parent = null;
        }

        public void CloseActiveTab()
        {
            var tabs = _tabDockingManager.Layout.Descendents().OfType<LayoutDocument>().ToList();

            // With one document or none, nothing is closed, so the last tab stays open.
            var activeTab = tabs.Count <= 1 ? null : tabs.FirstOrDefault(x => x.IsActive);

            activeTab?.Close();
        }

        public void BeforeReconnect()
        {
            CloseTabsOnReconnect();
        }

        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
            // ToList walks the whole layout before any Reconnect call runs.
            GetViewModelCollection().ToList().ForEach(vm => vm.Reconnect(context, multiSelectManager));
        }

        public void Dispose()
        {
            // View models are cleared but the docking manager subscriptions remain; only AddTab
            // checks the disposed flag.
            GetViewModelCollection().ForEach(vm => vm.Clear(true));
            _isDisposed = true;
        }

        private void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            if (!(e.Document.Content is TabView tabView))
                return;

            var dockingManager = (DockingManager)sender;
            var canClose = tabView.ViewModel.ContentViewModel;
            // Closing proceeds when the tab has no content view model or the view model agrees;
            // otherwise it is cancelled. The callback activates the document being closed.
            if (canClose == null || canClose.CanClose(() => dockingManager.ActiveContent = e.Document))
                return;

            e.Cancel = true;
        }

        private void CloseTabsOnReconnect()
        {
            // ToList snapshots the matching documents first, because Close detaches them from the
            // tree being walked.
            foreach (LayoutDocument document in _tabDockingManager.Layout.Descendents().OfType<LayoutDocument>().Where(v => v.Content is TabView tabView && tabView.ViewModel.CloseOnReconnect()).ToList())
            {
                document.Close();
            }
        }

        /// <summary>
        /// Lazy iterator over every LayoutDocument holding a TabView with a non-null view model; it
        /// re-walks the layout each time it is enumerated.
        /// </summary>
        private IEnumerable<TabViewModel> GetViewModelCollection()
        {
            foreach (var descandant in _tabDockingManager.Layout.Descendents())
            {
                if (!(descandant is LayoutDocument document) || !(document.Content is TabView tabView) || tabView.ViewModel == null)
                    continue;

                yield return tabView.ViewModel;
            }
        }

        private void OnLayoutDocumentPaneGroupChanged(object sender, EventArgs e)
        {
            if (sender is LayoutDocumentPaneGroup)
            {
                // Handlers are removed from the old panes before the snapshot is replaced, so no
                // pane ends up subscribed twice or left subscribed after removal.
                UnSubscribeToChangesInDocumentPanes();

                _listOfLayoutDocumentPanes = _layoutDocumentPaneGroup.Children.ToList();

                SubscribeToChangesInDocumentPanes();

                UpdateCloseAndFloatTabs();

                foreach (var layoutDocumentPane in _listOfLayoutDocumentPanes.OfType<LayoutDocumentPane>())
                {
                    // Docked-state detection is queued with BeginInvoke so it runs after the
                    // current layout change has been processed.
                    layoutDocumentPane.Dispatcher.BeginInvoke(() => HandleTabsDockedState(layoutDocumentPane));
                }
            }
        }

        private void DocumentPaneOnChildrenCollectionChanged(object sender, EventArgs eventArgs)
        {
            if (sender is LayoutDocumentPane layoutDocumentPane)
            {
                UpdateCloseAndFloatTabs();
                layoutDocumentPane.Dispatcher.BeginInvoke(() => HandleTabsDockedState(layoutDocumentPane));
            }
        }

        private void UpdateCloseAndFloatTabs()
        {
            // Counts documents whose parent is exactly a LayoutDocumentPane. When only one
            // remains, that tab can neither close nor float; otherwise every document in the
            // layout is allowed both.
            var tabsInDocumentPane = GetTabsInDocumentPane();
            if (GetTabsInDocumentPane().Count == 1)
            {
                SetFloatingAndClosing(tabsInDocumentPane.First(), false);
            }
            else
            {
                SetAllTabsCanCloseAndFloat();
            }
        }

        private void SetAllTabsCanCloseAndFloat()
        {
            _tabDockingManager.Layout.Descendents().OfType<LayoutDocument>().ForEach(
                tab => { SetFloatingAndClosing(tab, true); });
        }

        private List<LayoutDocument> GetTabsInDocumentPane()
        {
            /*
                AvalonDock order of Layout elements:
                 - DockingManager
                 - LayoutDocumentPaneGroup
                 - LayoutDocumentPane
                 - LayoutDocument/TabLayoutDocument
            */

            return _tabDockingManager.Layout.Descendents().OfType<LayoutDocument>().Where(doc => doc.Parent != null &&
                            doc.Parent.GetType() == typeof(LayoutDocumentPane)).ToList();
        }

        private void SetFloatingAndClosing(LayoutContent tabContent, bool enable)
        {
            // CanClose and CanFloat are always set together to the same value.
            tabContent.CanClose = tabContent.CanFloat = enable;
        }

        private void SubscribeToChangesInDocumentPanes()
        {
            foreach(var pane in _listOfLayoutDocumentPanes)
            {
                if(pane is LayoutDocumentPane documentPane)
                    documentPane.ChildrenCollectionChanged += DocumentPaneOnChildrenCollectionChanged;
            }
        }

        private void UnSubscribeToChangesInDocumentPanes()
        {
            foreach (var pane in _listOfLayoutDocumentPanes)
            {
                if (pane is LayoutDocumentPane documentPane)
                    documentPane.ChildrenCollectionChanged -= DocumentPaneOnChildrenCollectionChanged;
            }
        }

        private TabLayoutDocument GetLastOpenedTabLayoutDocument()
        {
            // Picks the TabLayoutDocument with the latest LastActivationTimeStamp, or null when
            // there are none.
            return _tabDockingManager.Layout.Descendents().OfType<TabLayoutDocument>().OrderByDescending(p => p.LastActivationTimeStamp).FirstOrDefault();
        }

        private void TabDockingManagerOnActiveContentChanged(object sender, EventArgs eventArgs)
        {
            // Pushes the current IsActive state to every tab's view model and its content view
            // model, so inactive tabs are told as well as the newly active one.
            foreach (var document in _tabDockingManager.Layout.Descendents().OfType<TabLayoutDocument>())
            {
                var layout = (LayoutContent)document;
                var isActive = layout.IsActive;
                (layout.Content as TabView)?.ViewModel?.SetIsActive(isActive);
                if (!(layout.Content is TabView tabView))
                    continue;

                tabView.ViewModel?.ContentViewModel?.SetIsActive(isActive);
            }
        }

        private void HandleTabsDockedState(LayoutDocumentPane layoutDocumentPane)
        {
            // Undocking is checked first, across all floating windows; docking is then checked
            // only for the pane that changed.
            HandleTabsUndocking();
            
            HandleTabsDocking(layoutDocumentPane);
        }

        /// <summary>
        /// Вызывает <see cref="TabViewModel.OnUndocked"/> для всех необходимых <see cref="TabViewModel"/> 
        /// </summary>
        private void HandleTabsUndocking()
        {
            // Floating document windows are found among the main window's owned windows; without a
            // main window nothing is done.
            var floatingWindows = Application.Current.MainWindow?.OwnedWindows.OfType<LayoutDocumentFloatingWindowControl>().ToList();
            if (floatingWindows == null)
                return;

            foreach (var item in floatingWindows)
            {
                var tabModel = (item.Model as LayoutDocumentFloatingWindow)?.RootDocument as TabLayoutDocument;
                var tabVm = (tabModel?.Content as TabView)?.ViewModel;
                if (tabVm != null)
                {
                    var tabId = tabVm.Id;
                    // A tab already recorded as undocked is skipped, so OnUndocked is called once
                    // per move into a floating window.
                    if (!_undockedTabs.Contains(tabId))
                    {
                        var windowHandle = new System.Windows.Interop.WindowInteropHelper(item).Handle; // Получаем дескриптор объекта Win32.
                        tabVm.OnUndocked(windowHandle);
                        _undockedTabs.Add(tabId);
                    }
                }
            }
        }

        /// <summary>
        /// Вызывает <see cref="TabViewModel.OnDocked"/> для всех необходимых <see cref="TabViewModel"/> 
        /// </summary>
        private void HandleTabsDocking(LayoutDocumentPane layoutDocumentPane)
        {
            foreach (var item in layoutDocumentPane.Children)
            {
                var tabVm = (item.Content as TabView)?.ViewModel;
                if (tabVm != null)
                {
                    var tabId = tabVm.Id;
                    // Only tabs previously recorded as undocked get OnDocked; removing the id lets
                    // a later undock be reported again.
                    if (_undockedTabs.Contains(tabId))
                    {
                        tabVm.OnDocked();
                        _undockedTabs.Remove(tabId);
                    }
                }
            }
        }
    }
}
