using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.Navigation;
using Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView;
using Welletec.Pilot.Client.DocumentExplorer.LinkedChatsView;
using Welletec.Pilot.Client.DocumentExplorer.LinkedObjectsView;
using Welletec.Pilot.Client.DocumentExplorer.LinkedTasksView;
using Welletec.Pilot.Client.DocumentPreview;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.FullscreenView;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TabDocumentPreview;
using Welletec.Pilot.Client.TasksNext.TaskNode;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.SDK;
using Welletec.Pilot.PluginLoader.ClientHost.TabsExtension;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK.Tabs;
using GuidListS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.GuidListS;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The documents tab: the object list beside the preview of the selected document's chosen
    /// version, with a tab title that follows the selection or the open folder. The viewer's
    /// commands (zoom, graphic layer, annotations filter) go to the document shown.
    /// </summary>
    public class DocumentExplorerViewModel : PropertyChangedBase, ITabContentVewModel, IDocumentExplorerTab, IDocumentObservable, IDocumentExplorer
    {
        private readonly IContextWrapper _context;
        private readonly ITabTitleChangeProvider _titleChangeProvider;
        private readonly IObjectListViewerViewModel _objectListViewerViewModel;
        private readonly TabDocumentPreviewModel _documentPreviewModel;
        private IVersionableObjectNodeViewModel _selectedNode;
        private PreviewModelObserver _previewObserver;
        private ScrollPosition _pendingScrollPosition;
        private readonly IMultiSelectManager _multiSelectManager;
        private readonly IViewModelContext _viewModelContext;
        private readonly ILongProcessDialogManager _longProcessDialogManager;
        private readonly ObservableCollection<ILinkedTab> _linkedTabs = new ObservableCollection<ILinkedTab>();
        private ILinkedTab _selectedLinkedTab;
        private readonly Dictionary<ExtensionTab, ITabsExtension<DocumentExplorerDetailsTabsContext>> _extensionTabs =
            new Dictionary<ExtensionTab, ITabsExtension<DocumentExplorerDetailsTabsContext>>();

        public DocumentExplorerViewModel(IContextWrapper context,
            IViewModelContext viewModelContext,
            IMultiSelectManager multiSelectManager,
            ICompareManager compareManager,
            IComparableTabProvider tabProvider,
            IStatusBar statusBar,
            ITabTitleChangeProvider titleChangeProvider,
            IObjectListViewerViewModel objectListViewerViewModel,
            ITabsService tabsService,
            IExtensionsObserver extensionsObserver,
            FullscreenListViewModel fullscreenListViewModel,
            ILongProcessDialogManager longProcessDialogManager)
        {
            _context = context;
            _titleChangeProvider = titleChangeProvider;
            _objectListViewerViewModel = objectListViewerViewModel;
            FullscreenListViewModel = fullscreenListViewModel;
            _multiSelectManager = multiSelectManager;
            _viewModelContext = viewModelContext;
            _longProcessDialogManager = longProcessDialogManager;

            _objectListViewerViewModel.SetMultiSelectManager(multiSelectManager);
            _objectListViewerViewModel.SetTabsService(tabsService);

            // The tab is the title provider (the tab layout document), as in the other tabs'
            // previews.
            _documentPreviewModel = new TabDocumentPreviewModel(context, multiSelectManager, viewModelContext.DialogService,
                titleChangeProvider, statusBar, compareManager, tabProvider, titleChangeProvider, viewModelContext,
                longProcessDialogManager, extensionsObserver);

            _objectListViewerViewModel.SelectedNodesChanged += OnSelectedNodesChanged;
            _objectListViewerViewModel.CurrentParentChanged += OnCurrentParentChanged;

            titleChangeProvider.ChangeTitle(Icons.Instance.DocumentsIcon, Resources.Documents, string.Empty);
        }

        public IObjectListViewerViewModel ObjectListViewerViewModel => _objectListViewerViewModel;

        public FullscreenListViewModel FullscreenListViewModel { get; }

        /// <summary>
        /// The selected object's tabs below the preview (the SDK's TabIds): linked objects, files,
        /// chats, tasks; then the plug-ins' tabs. Empty unless one object is selected.
        /// </summary>
        public ObservableCollection<ILinkedTab> LinkedTabs => _linkedTabs;

        public ILinkedTab SelectedLinkedTab
        {
            get => _selectedLinkedTab;
            set
            {
                SetExtensionTabIsActive(_selectedLinkedTab, false);
                _selectedLinkedTab = value;
                SetExtensionTabIsActive(_selectedLinkedTab, true);
                NotifyOfPropertyChange(nameof(SelectedLinkedTab));
            }
        }

        /// <summary>
        /// The preview control takes the preview through this model; the models it builds for each
        /// document are kept, so the viewer's commands reach the one shown.
        /// </summary>
        public void SetDocumentObserver(IDocumentObserver documentObserver)
        {
            _previewObserver = new PreviewModelObserver(documentObserver);
            _documentPreviewModel.SetDocumentObserver(_previewObserver);
        }

        /// <summary>
        /// The file a document shows: the first one of a kind the viewer opens, null when there is
        /// none.
        /// </summary>
        public static INFile GetDisplayedFile(IEnumerable<INFile> files)
        {
            return files.FirstOrDefault(f => f.Name.IsSupportedDocument());
        }

        /// <summary>
        /// A scroll position given here is where the document opens once it is shown.
        /// </summary>
        public void ShowNode(NavigationTarget target, bool openIt, ScrollPosition scrollPosition = null)
        {
            _pendingScrollPosition = scrollPosition;
            _objectListViewerViewModel.ShowNode(target, openIt);
        }

        public void NavigateTo(NavigationNodeItem item, ScrollPosition scrollPosition)
        {
            _pendingScrollPosition = scrollPosition;
            _objectListViewerViewModel.NavigateTo(item);
        }

        public void ClearSelection()
        {
            _objectListViewerViewModel.ClearSelection();
        }

        /// <summary>
        /// The window the explorer is shown in (the application's main window), for dialogs and the
        /// fullscreen viewer it owns.
        /// </summary>
        public IntPtr GetWindowHandle()
        {
            var window = System.Windows.Application.Current?.MainWindow;
            return window == null ? IntPtr.Zero : new System.Windows.Interop.WindowInteropHelper(window).Handle;
        }

        #region Viewer

        private IXpsViewerSdk Viewer => _previewObserver?.PreviewModel?.XpsViewerSdk;

        public int CurrentPageNumber => Viewer.CurrentPageNumber;

        public void ZoomToElement(Guid id, double scale = 1)
        {
            Viewer?.ZoomToElement(id, scale);
        }

        public void SubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener)
        {
            Viewer?.SubscribeLeftMouseClick(leftMouseClickListener);
        }

        public void UnsubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener)
        {
            Viewer?.UnsubscribeLeftMouseClick(leftMouseClickListener);
        }

        public void SetGraphicLayerElementsVisibility(IList<Guid> elementIds, bool hidden)
        {
            Viewer?.SetGraphicLayerElementsVisibility(elementIds, hidden);
        }

        public void SetAnnotationsFilter(string caption, string searchString)
        {
            _previewObserver?.PreviewModel?.SetAnnotationsFilter(caption, searchString);
        }

        public void ZoomToFit(int pageNumber)
        {
            Viewer?.ZoomToFit(pageNumber);
        }

        public void ZoomIn()
        {
            Viewer?.ZoomIn();
        }

        public void ZoomOut()
        {
            Viewer?.ZoomOut();
        }

        /// <summary>
        /// Selects the document in the list, which shows it in the preview.
        /// </summary>
        public void ShowDocument(Guid documentId)
        {
            ShowNode(new NavigationTarget(documentId), false);
        }

        /// <summary>
        /// Shows the selected document again, e.g. after its files changed.
        /// </summary>
        public void UpdateDocumentPreview()
        {
            DisplaySelected();
        }

        #endregion

        #region ITabContentVewModel

        public void NotifyOrgUnitChanged()
        {
        }

        public void OnLocationChanged()
        {
            _previewObserver?.PreviewModel?.OnWindowsLocationChanged();
        }

        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
            _objectListViewerViewModel.SetMultiSelectManager(multiSelectManager);
            _documentPreviewModel.ClearDisplayedFile();
        }

        /// <summary>
        /// The explorer stays open over a reconnection and shows the same folder.
        /// </summary>
        public bool CloseOnReconnect()
        {
            return false;
        }

        public TabS GetTabState()
        {
            return new TabS
            {
                Selection = GuidListS.FromList(_objectListViewerViewModel.GetListViewState()),
                TabType = TabType.Document
            };
        }

        public void ApplyTabState(TabS state)
        {
            _objectListViewerViewModel.ApplyListViewState(state.Selection.List);
        }

        /// <summary>
        /// Takes object targets only; other kinds of target belong to other tabs.
        /// </summary>
        public bool NavigateTo(NavigationTarget navigationTarget)
        {
            if (navigationTarget == null || navigationTarget.Type != NavTargetType.Object)
            {
                return false;
            }
            ShowNode(navigationTarget, false);
            return true;
        }

        public void SetIsActive(bool isActive)
        {
        }

        /// <summary>
        /// Unsaved changes of the shown document (annotations, signatures) are offered for saving
        /// first.
        /// </summary>
        public bool CanClose(Action bringIntoView)
        {
            _previewObserver?.PreviewModel?.PreventChangesLost(bringIntoView);
            return true;
        }

        public void Clear(bool isClose = false)
        {
            if (isClose)
            {
                _objectListViewerViewModel.SelectedNodesChanged -= OnSelectedNodesChanged;
                _objectListViewerViewModel.CurrentParentChanged -= OnCurrentParentChanged;
                UpdateLinkedTabs(null);
            }
            _documentPreviewModel.Clear(isClose);
        }

        #endregion

        public override string ToString()
        {
            return "AUIDDocumentExplorer";
        }

        private void OnSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            var nodes = e.SelectedNodes?.ToList() ?? new List<INodeViewModel>();
            _selectedNode = nodes.Count == 1 ? nodes[0] as IVersionableObjectNodeViewModel : null;
            DisplaySelected();
            UpdateLinkedTabs(nodes.Count == 1 ? nodes[0] as IObjectNodeViewModel : null);
            UpdateTitle();
        }

        private void OnCurrentParentChanged(object sender, CurrentParentChangedEventArgs e)
        {
            UpdateTitle();
        }

        /// <summary>
        /// A selected document with a file the viewer opens is shown in its chosen version;
        /// anything else clears the preview.
        /// </summary>
        private void DisplaySelected()
        {
            var node = _selectedNode;
            if (_previewObserver == null || node == null || GetDisplayedFile(node.CurrentFiles) == null)
            {
                _documentPreviewModel.ClearDisplayedFile();
                return;
            }
            // The document's viewer gets its full-screen button: the store opens the full-screen
            // window on this node.
            _previewObserver.Files = node.CurrentFiles.ToList();
            _previewObserver.FullscreenContextStore = new FullscreenContextStore(node, _multiSelectManager, FullscreenListViewModel, _context,
                _viewModelContext.DialogService, this, _longProcessDialogManager, new EmptySdkRenderCommandsExtender(), _viewModelContext);
            _documentPreviewModel.DisplayFiles(node.CurrentFiles, node.CurrentVersionedObject, null, node.IsActualSelected, node.IsReadOnly);
            if (_pendingScrollPosition != null)
            {
                _previewObserver.PreviewModel?.PresetScrollPosition(_pendingScrollPosition);
                _pendingScrollPosition = null;
            }
        }

        /// <summary>
        /// The linked tabs are made anew for each selected object; the tab chosen before stays
        /// chosen (by its id). The tabs of the object selected before are disposed.
        /// </summary>
        private void UpdateLinkedTabs(IObjectNodeViewModel node)
        {
            var selectedTabId = _selectedLinkedTab?.TabId;
            SelectedLinkedTab = null;
            foreach (var tab in _linkedTabs.OfType<IDisposable>())
                tab.Dispose();
            foreach (var extensionTab in _extensionTabs)
                extensionTab.Value.OnDisposed(extensionTab.Key.TabId);
            _extensionTabs.Clear();
            _linkedTabs.Clear();
            if (node?.StorageItem == null)
                return;
            _linkedTabs.Add(new LinkedObjectsViewModel(_viewModelContext, node));
            _linkedTabs.Add(new DocumentFilesViewModel(node.StorageItem, _viewModelContext));
            _linkedTabs.Add(new LinkedChatsViewModel(node.StorageItem.Source, _viewModelContext));
            _linkedTabs.Add(new LinkedNextTasksViewModel(_viewModelContext, _multiSelectManager, node, new NextTaskNodeFactory(_viewModelContext)));
            // The plug-ins add their tabs after the built-in ones, which they may also remove by
            // the SDK's TabIds.
            foreach (var extension in _viewModelContext.ExtensionsObserver.GetService<ITabsExtension<DocumentExplorerDetailsTabsContext>>().ToList())
                extension.BuildTabs(new LinkedTabsBuilder(this, extension), new DocumentExplorerDetailsTabsContext());
            if (_linkedTabs.Count == 0)
                return;
            SelectedLinkedTab = _linkedTabs.FirstOrDefault(t => t.TabId == selectedTabId) ?? _linkedTabs[0];
        }

        private void SetExtensionTabIsActive(ILinkedTab tab, bool isActive)
        {
            if (tab is ExtensionTab extensionTab && _extensionTabs.TryGetValue(extensionTab, out var extension))
            {
                extensionTab.IsActive = isActive;
                extension.OnIsActiveChanged(extensionTab.TabId, isActive);
            }
        }

        /// <summary>
        /// The builder a plug-in's details tabs extension gets: its views become tabs of the
        /// selected object; it sees and removes the tabs there by id.
        /// </summary>
        private class LinkedTabsBuilder : ITabsBuilder
        {
            private readonly DocumentExplorerViewModel _owner;
            private readonly ITabsExtension<DocumentExplorerDetailsTabsContext> _extension;

            public LinkedTabsBuilder(DocumentExplorerViewModel owner, ITabsExtension<DocumentExplorerDetailsTabsContext> extension)
            {
                _owner = owner;
                _extension = extension;
            }

            public void AddTab(Guid id, string title, System.Windows.FrameworkElement view)
            {
                var tab = new ExtensionTab(id, title, view);
                _owner._extensionTabs[tab] = _extension;
                _owner._linkedTabs.Add(tab);
            }

            public SDK.Tabs.ITab[] GetTabs()
            {
                return _owner._linkedTabs.Select(t => DataObjects.Convert(t)).ToArray();
            }

            public void RemoveTab(Guid id)
            {
                var tab = _owner._linkedTabs.FirstOrDefault(t => t.TabId == id);
                if (tab == null)
                    return;
                _owner._linkedTabs.Remove(tab);
                (tab as IDisposable)?.Dispose();
                if (tab is ExtensionTab extensionTab)
                    _owner._extensionTabs.Remove(extensionTab);
            }
        }

        /// <summary>
        /// Title priority: the selected node, then a folder other than the root, else Documents.
        /// </summary>
        private void UpdateTitle()
        {
            var title = Resources.Documents;
            var currentParent = _objectListViewerViewModel.CurrentParent;
            if (currentParent != null && !currentParent.IsRoot)
            {
                title = currentParent.Title;
            }
            var selectedNode = _objectListViewerViewModel.SelectedNode;
            if (selectedNode != null)
            {
                title = selectedNode.Title;
            }
            _titleChangeProvider.ChangeTitle(Icons.Instance.DocumentsIcon, title, string.Empty);
        }

        /// <summary>
        /// Passes everything on to the preview control and keeps the preview model it built last.
        /// </summary>
        private class PreviewModelObserver : IDocumentObserver
        {
            private readonly IDocumentObserver _observer;

            public PreviewModelObserver(IDocumentObserver observer)
            {
                _observer = observer;
            }

            public IPreviewModel PreviewModel { get; private set; }

            public IFullscreenContextStore FullscreenContextStore { get; set; }

            public IReadOnlyCollection<INFile> Files { get; set; }

            public IExtensionsObserver ExtensionsObserver
            {
                get => _observer.ExtensionsObserver;
                set => _observer.ExtensionsObserver = value;
            }

            public IPreviewModel DocumentChanged(string fileName, IAnnotationProxy annotationProxy, IRenderHostApp renderHostApp,
                IAccessChecker accessChecker, IHandlerReciever handlerReciever, ILongProcessDialogManager longProcessDialogManager,
                ISdkRenderCommandsExtender sdkRenderCommandsExtender, IProjectionsRepository repository, IExtensionsService extensionsService,
                IDialogService dialogService)
            {
                // A document of the explorer opens in the viewer with its full-screen button.
                if (FullscreenContextStore != null && Files != null)
                    return DocumentChanged(GetDisplayedFile(Files), Files, annotationProxy, renderHostApp, FullscreenContextStore, accessChecker,
                        handlerReciever, longProcessDialogManager, sdkRenderCommandsExtender, repository, extensionsService, dialogService);
                return PreviewModel = _observer.DocumentChanged(fileName, annotationProxy, renderHostApp, accessChecker, handlerReciever,
                    longProcessDialogManager, sdkRenderCommandsExtender, repository, extensionsService, dialogService);
            }

            public IPreviewModelEx DocumentChanged(INFile newDisplayFile, IReadOnlyCollection<INFile> files, IAnnotationProxy annotationProxy,
                IRenderHostApp renderHostApp, IFullscreenContextStore fullscreenContextStore, IAccessChecker accessChecker,
                IHandlerReciever handlerReciever, ILongProcessDialogManager longProcessDialogManager,
                ISdkRenderCommandsExtender sdkRenderCommandsExtender, IProjectionsRepository repository, IExtensionsService extensionsService,
                IDialogService dialogService)
            {
                var model = _observer.DocumentChanged(newDisplayFile, files, annotationProxy, renderHostApp, fullscreenContextStore, accessChecker,
                    handlerReciever, longProcessDialogManager, sdkRenderCommandsExtender, repository, extensionsService, dialogService);
                PreviewModel = model;
                return model;
            }

            public IPreviewModelEx DocumentUpdated(IReadOnlyList<INFile> documentName, INFile newDisplayFile, IAnnotationProxy annotationProxy,
                IRenderHostApp renderHostApp, IEnumerable<DValue> attributes, IFullscreenContextStore fullscreenStore, IAccessChecker accessChecker,
                IHandlerReciever handlerReciever, ILongProcessDialogManager longProcessDialogManager,
                ISdkRenderCommandsExtender sdkRenderCommandsExtender, IProjectionsRepository repository, IExtensionsService extensionsService,
                IDialogService dialogService)
            {
                var model = _observer.DocumentUpdated(documentName, newDisplayFile, annotationProxy, renderHostApp, attributes, fullscreenStore,
                    accessChecker, handlerReciever, longProcessDialogManager, sdkRenderCommandsExtender, repository, extensionsService, dialogService);
                PreviewModel = model;
                return model;
            }

            public void Clear(bool isClosed = false)
            {
                PreviewModel = null;
                _observer.Clear(isClosed);
            }

            public void InitComparableVariables(ICompareManager compareManager, IComparableTabProvider provider, ITab tab)
            {
                _observer.InitComparableVariables(compareManager, provider, tab);
            }
        }
    }
}
