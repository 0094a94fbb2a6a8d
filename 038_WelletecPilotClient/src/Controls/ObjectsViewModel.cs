/*
 * Backs an explorer view of repository objects. The constructor creates every command once, then
 * starts an asynchronous load of the root object; RootItem is set only when that load completes,
 * and until then ShowNode does nothing. The selection lives in _selectedNodesCore.
 * SetSelectedNodes and ShowNode replace it, and OnSelectionChanged re-queries the clipboard and
 * delete commands and raises SelectedNodesChanged. Most commands read SelectedNodes when they run,
 * or take their nodes from the command parameter through GetNodes. Changes to the repository
 * (paste, delete, move, restore, register, source links) are collected in one modifier and applied
 * once per action. Derived views change behaviour through the virtual members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.Commands;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Dialogs.SaveFileDialog;
using Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.PilotStorage;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.Client.TasksNext.Templates;
using Welletec.Pilot.Client.Xps.Compare;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Utils;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using ListSortDirection = System.ComponentModel.ListSortDirection;
using NavigationTarget = Welletec.Pilot.ProjectionsRepository.NavigationTarget;
using ExtensionInputBinding = Welletec.Pilot.Client.Controls.Tools.ExtensionInputBinding;
using IFeatureService = Welletec.Pilot.ClientCore.IFeatureService;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// The objects view behind the explorer's lists and trees: its root node (built once the root
    /// object loads), the selection, navigation to an object by id (loading and opening its
    /// parents on the way), and the commands its context menu and toolbar offer on the selection.
    /// Copied and cut nodes go to the clipboard as a list of object ids.
    /// </summary>
    public class ObjectsViewModel : PropertyChangedBase, IContextMenuModel, IObjectsViewNavigationProvider, ISelectNode, IOpenFileCommandContainerHost
    {
        /// <summary>
        /// Clipboard format of copied nodes: an ArrayList of their object ids.
        /// </summary>
        public const string CopiedNodesDataTypeName = "PilotCopiedNodes";

        /// <summary>
        /// Protected so that derived views can reach the same context, services and factories.
        /// </summary>
        protected readonly IViewModelContext _viewModelContext;
        protected readonly IContextWrapper _context;
        protected readonly IDialogService _dialogService;
        protected readonly INodeViewModelFactory _nodeFactory;
        protected readonly ObjectsViewProperties _viewProperties;
        protected readonly IExtensionsObserver _extentions;
        protected readonly CompareWithContainer _compareWithContainer;
        /// <summary>
        /// Runs ExecuteExtensionCommand with the hot key's command id as its parameter.
        /// </summary>
        protected readonly DelegateCommand<string> _extensionHotKeyCommand;
        protected readonly DelegateCommand<object> _pasteCommand;
        protected readonly DelegateCommand<object> _pasteAsShortcutCommand;
        protected ITabsService _tabsService;
        /// <summary>
        /// Never null: it starts as an empty array, and SetSelectedNodes turns a null selection
        /// into an empty array.
        /// </summary>
        protected INodeViewModel[] _selectedNodesCore = new INodeViewModel[0];

        /// <summary>
        /// The root object's id. It is loaded in the constructor and used as the parent in
        /// CreateNode when no node is given.
        /// </summary>
        private readonly Guid _rootId;
        private readonly OpenFileCommandContainer _openFileCommandContainer;
        private readonly DelegateCommand<CreateNodeCommandParameter> _createNodeCommand;
        private readonly DelegateCommand<SortStateS> _sortCommand;
        private readonly DelegateCommand<object> _copyCommand;
        private readonly DelegateCommand<object> _cutCommand;
        private readonly DelegateCommand<object> _deleteCommand;
        private readonly DelegateCommand<object> _copyIdCommand;
        private readonly DelegateCommand<object> _copyFilePathCommand;
        private readonly DelegateCommand<object> _navigateCommand;
        private readonly DelegateCommand<object> _showPropertiesCommand;
        private readonly DelegateCommand<object> _showMountedFilesCommand;
        private readonly DelegateCommand<object> _addToFavoritesCommand;
        private readonly DelegateCommand<object> _deleteFromFavoritesCommand;
        private readonly DelegateCommand<object> _acceptCommand;
        private readonly DelegateCommand<object> _restoreToOriginalLocationCommand;
        private readonly DelegateCommand<object> _registerCommand;
        private readonly DelegateCommand<object> _attachToTemplateCommand;
        private readonly DelegateCommand<object> _updateSourceFileCommand;
        private readonly DelegateCommand<object> _showSourceFileCommand;
        private readonly DelegateCommand<object> _saveFileCommand;
        private readonly DelegateCommand<object> _saveAsImageCommand;
        private readonly DelegateCommand<object> _saveProjectCommand;
        private readonly DelegateCommand<object> _importProjectCommand;
        private readonly DelegateCommand<object> _sendByEmailCommand;
        private readonly DelegateCommand<object> _sendToDocumentMergerCommand;
        private readonly DelegateCommand<object> _buildReportCommand;
        private readonly DelegateCommand<object> _discardSentCommand;
        private readonly DelegateCommand<object> _saveDocumentCommand;
        private readonly DelegateCommand<object> _batchPrintingSelectedElementsCommand;
        private readonly ICommand _subscribeToChangesCommand;
        private readonly ICommand _unsubscribeToChangesCommand;
        private readonly ICommand _updateBarcodeLabelsCommand;
        /// <summary>
        /// The storage commands wrap the commands controller's commands. They receive the
        /// selection's drive paths and objects, evaluated at the moment they run.
        /// </summary>
        private readonly DelegateStorageCommand _showSharingSettingsCommand;
        private readonly DelegateStorageCommand _freezeCommand;
        private readonly DelegateStorageCommand _unfreezeCommand;
        private readonly DelegateStorageCommand _createObjectChatCommand;
        private readonly DelegateStorageCommand _attachToSimpleTaskCommand;
        private readonly DelegateStorageCommand _attachToWorkflowCommand;
        /// <summary>
        /// Created by GetContextMenu on the first BuildContextMenu call and reused after that.
        /// </summary>
        private ObjectsContextMenuBase _contextMenu;
        /// <summary>
        /// Null until the root object has loaded; ShowNode checks this.
        /// </summary>
        private NodeViewModel _rootItem;
        /// <summary>
        /// Filled from GetExtensionInputBindings on the first read of ExtensionInputBindings.
        /// </summary>
        private ObservableCollection<ExtensionInputBinding> _extensionInputBindings;

        public event EventHandler<SelectedNodesChangedEventArgs> SelectedNodesChanged;
        public event EventHandler<UiSearchStringChangedEventArgs> UiSearchStringChanged;

        public ObjectsViewModel(Guid rootId, IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory, ObjectsViewProperties viewProperties)
        {
            if (viewModelContext == null)
            {
                throw new ArgumentNullException(nameof(viewModelContext));
            }

            _rootId = rootId;
            _viewModelContext = viewModelContext;
            // The context and dialog service are copied out of viewModelContext once. Later
            // changes to viewModelContext's members are not seen through these fields.
            _context = viewModelContext.Context;
            _dialogService = viewModelContext.DialogService;
            _nodeFactory = nodeFactory ?? throw new ArgumentNullException(nameof(nodeFactory));
            _viewProperties = viewProperties ?? throw new ArgumentNullException(nameof(viewProperties));
            _extentions = viewModelContext.ExtensionsObserver;
            // One compare container per view, exposed through CompareWithContainer for the context
            // menu.
            _compareWithContainer = new CompareWithContainer(_dialogService);
            // The container is given this view as its host, so its open-file command asks
            // CanOpenFile, GetFileExtension and GetFilePathAsync about this view's selection.
            _openFileCommandContainer = new OpenFileCommandContainer(this);
            _extensionHotKeyCommand = new DelegateCommand<string>(ExecuteExtensionCommand);

            // Only a null parameter is rejected here; CreateNode reads the type and the optional
            // node from it.
            _createNodeCommand = new DelegateCommand<CreateNodeCommandParameter>(CreateNode, p => p != null);
            // Sorting applies to the first selected node only. With nothing selected,
            // FirstOrDefault gives null and SetSortingToNode ignores it.
            _sortCommand = new DelegateCommand<SortStateS>(s => SetSortingToNode(SelectedNodes.FirstOrDefault(), s.SortDirection, s.PropertyName), s => s != null);
            // Copy, cut, delete and both paste commands are re-queried on every selection change
            // through OnSelectionChanged. The paste commands are also re-queried after each copy
            // or cut.
            _copyCommand = new DelegateCommand<object>(_ => Copy(), _ => CanCopy()) { Caption = VisualElements.Properties.Resources.CopyString, InputGestureText = "Ctrl+C" };
            _cutCommand = new DelegateCommand<object>(_ => Cut(), _ => CanCut()) { Caption = Resources.CutCommadCaption, InputGestureText = "Ctrl+X" };
            // The parameter can carry the target nodes; with any other parameter, the selection is
            // the paste target.
            _pasteCommand = new DelegateCommand<object>(p => PasteCore(GetNodes(p)), p => CanPasteCore(GetNodes(p))) { Caption = Resources.PasteCommandCaption, InputGestureText = "Ctrl+V" };
            _pasteAsShortcutCommand = new DelegateCommand<object>(p => PasteAsShortcutCore(GetNodes(p)), p => CanPasteAsShortcutCore(GetNodes(p)));
            _deleteCommand = new DelegateCommand<object>(_ => Delete(), _ => CanDelete()) { Caption = Resources.CommandDelete, InputGestureText = "Del" };
            _copyIdCommand = new DelegateCommand<object>(p => CopyIds(GetNodes(p)));
            _copyFilePathCommand = new DelegateCommand<object>(_ => CopyFilePath(), _ => CanShowCopyFilePathMenu());
            _navigateCommand = new DelegateCommand<object>(p => Navigate(GetNodes(p)));
            _showPropertiesCommand = new DelegateCommand<object>(p => ShowProperties(GetNodes(p)));
            // The can-execute check also needs IsSubItemsVisible, so views that hide sub-items
            // never offer this command.
            _showMountedFilesCommand = new DelegateCommand<object>(p => ShowMountedFiles(GetNodes(p)), p => CanShowMountedFiles(GetNodes(p), IsSubItemsVisible));
            _addToFavoritesCommand = new DelegateCommand<object>(p => AddToFavorites(GetNodes(p)));
            _deleteFromFavoritesCommand = new DelegateCommand<object>(p => DeleteFromFavorites(GetNodes(p)));
            // Always disabled here. Its action does nothing, and its can-execute always returns
            // false.
            _acceptCommand = new DelegateCommand<object>(_ => { }, _ => false);
            _restoreToOriginalLocationCommand = new DelegateCommand<object>(p => RestoreToOriginalLocation(GetNodes(p)), p => CanRestoreToOriginalLocation(GetNodes(p)));
            _registerCommand = new DelegateCommand<object>(_ => Register(), _ => CanRegister());
            // Enabled only for a Template or a TemplateValue parameter. AttachSelectionToTemplate
            // reads the value from either one.
            _attachToTemplateCommand = new DelegateCommand<object>(AttachSelectionToTemplate, p => p is Template || p is TemplateValue);
            // The subscribe command receives the selected objects' ids, while the unsubscribe
            // command receives the nodes themselves. Both read the selection when they run.
            _subscribeToChangesCommand = new SubscribeToChangesCommand(() => GetStorageItems(SelectedNodes).Select(x => x.Id).ToArray(), _context);
            _unsubscribeToChangesCommand = new UnsubscribeToChangesCommand(() => SelectedNodes, _context);
            // The selected documents (and the documents under the selected folders) go to the batch print dialog.
            _batchPrintingSelectedElementsCommand = new DelegateCommand<object>(
                _ => _dialogService.ShowBatchPrintDialog(GetStorageItems(SelectedNodes).Select(x => x.Id).ToList(), _viewModelContext),
                _ => CanBatchPrinting());
            // The selected documents are saved to disk through the save document dialog.
            _saveDocumentCommand = new DelegateCommand<object>(
                _ => _dialogService.ShowSaveDocumentDialog(GetStorageItems(SelectedNodes).Select(x => (IDocumentObject)new DocumentObject(x, true)).ToList(),
                    _viewModelContext, _viewModelContext.ViewModelFactory.Create<IMultiSelectManager>()),
                _ => CanSaveDocument());
            // The files of the selected objects are written, as they are, to the folder the user picks.
            _saveFileCommand = new DelegateCommand<object>(p => SaveFiles(GetNodes(p)), p => GetNodes(p).AllCanHaveFiles());
            // The pages of the selected documents are written as images in the format, quality and
            // folder of the save as image dialog.
            _saveAsImageCommand = new DelegateCommand<object>(_ => SaveAsImage(), _ => SelectedNodes.AllCanSavableAsImage());
            // The source link menus hand the kind of item to link (a drive file or folder) as the
            // parameter.
            _updateSourceFileCommand = new DelegateCommand<object>(p => UpdateSourceFile((SourceItemKind)p), p => p is SourceItemKind && CanShowSourceFile(SelectedNodes));
            // Enabled only when exactly one object is selected and it has a source link;
            // GetSourceFileLinkKind returns null in every other case.
            _showSourceFileCommand = new DelegateCommand<object>(_ => ShowSourceFile(), _ => GetSourceFileLinkKind(SelectedNodes) != null);
            // The selected project (or the selected items of a project) is exported through the
            // project export dialog.
            _saveProjectCommand = new DelegateCommand<object>(_ => SaveProject(), _ => MenuItemsProvider.CanExport(this));
            // The program's import service asks for the project archive (or its XML description) and
            // imports it.
            _importProjectCommand = new DelegateCommand<object>(_ => ImportProject());
            // Uses the same rule as saving files: every node in the parameter, or in the
            // selection, must be able to have files.
            _sendByEmailCommand = new DelegateCommand<object>(p => SendByEmail(GetNodes(p)), p => GetNodes(p).AllCanHaveFiles());
            // The selected documents go to the document merger's tab.
            _sendToDocumentMergerCommand = new DelegateCommand<object>(
                _ => _viewModelContext.DocumentMergerService.AddDocuments(GetStorageItems(SelectedNodes)),
                _ => SelectedNodes.AllObjectsOfXpsOrPdfType());
            // The report menus hand the chosen report as the parameter.
            _buildReportCommand = new DelegateCommand<object>(p => BuildReport(p as DataClasses.ReportsObserving.ReportObservingItem), p => p is DataClasses.ReportsObserving.ReportObservingItem);
            // Runs on the nodes from the parameter, or the selection, and only when all of them
            // are in the Local synchronization state.
            _discardSentCommand = new DelegateCommand<object>(p => DiscardSent(GetNodes(p)), p => CanDiscardSent(GetNodes(p)));
            // The command only receives the selected nodes that are versionable.
            _updateBarcodeLabelsCommand = new UpdateBarcodeLabelsCommand(_context, () => SelectedNodes.OfType<IVersionableObjectNodeViewModel>(), _dialogService);

            var commandsController = viewModelContext.CommandsController;
            // These three delegates are evaluated when a command runs or is queried, so the six
            // storage commands always see the current selection. canExecute needs at least one
            // selected object.
            Func<IEnumerable<PathInfo>> getPaths = () => GetPathInfos(SelectedNodes);
            Func<IEnumerable<IObject>> getStorageItems = () => GetStorageItems(SelectedNodes);
            Func<bool> canExecute = () => GetStorageItems(SelectedNodes).Any();
            _showSharingSettingsCommand = new DelegateStorageCommand(commandsController.SharingSettingsCommand, getPaths, getStorageItems, canExecute);
            _freezeCommand = new DelegateStorageCommand(commandsController.FreezeCommand, getPaths, getStorageItems, canExecute);
            _unfreezeCommand = new DelegateStorageCommand(commandsController.UnfreezeCommand, getPaths, getStorageItems, canExecute);
            _createObjectChatCommand = new DelegateStorageCommand(commandsController.ShowChatCommand, getPaths, getStorageItems, canExecute);
            _attachToSimpleTaskCommand = new DelegateStorageCommand(commandsController.AttachToSimpleTaskSubMenuCommand, getPaths, getStorageItems, canExecute);
            _attachToWorkflowCommand = new DelegateStorageCommand(commandsController.AttachToWorkflowSubMenuCommand, getPaths, getStorageItems, canExecute);

            // The root is loaded asynchronously, and RootItem is set in the callback on the UI
            // dispatcher. No failure callback is given, so a failed load leaves RootItem null and
            // navigation stays inert.
            LoadObject(_context.GetRepository(), viewModelContext.ConnectionListener, _dialogService.UiThreadDispatcher, rootId,
                root => RootItem = CreateRootNode(root, _context));
        }

        #region Root and selection

        public NodeViewModel RootItem
        {
            get { return _rootItem; }
            set
            {
                _rootItem = value;
                NotifyOfPropertyChange(nameof(RootItem));
            }
        }

        /// <summary>
        /// The root the view shows for the root object: a root node that navigates through this
        /// view.
        /// </summary>
        protected virtual NodeViewModel CreateRootNode(IObject root, IContext context)
        {
            return new RootNodeViewModel(root, _viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(), _viewProperties, this);
        }

        protected virtual INodeViewModelBehaviorFactory GetNodeViewModelBehaviorFactory()
        {
            // The default is the dummy behaviour; derived views override this to give their nodes
            // real behaviour.
            return DummyNodeViewModelBehavior.Factory;
        }

        /// <summary>
        /// The nodes the commands act on; a derived view may put the open folder in when nothing is
        /// selected.
        /// </summary>
        public INodeViewModel[] SelectedNodes => GetSelectedNodes() ?? new INodeViewModel[0];

        /// <summary>
        /// May return null in an override; SelectedNodes turns null into an empty array, so callers
        /// never see null.
        /// </summary>
        protected virtual INodeViewModel[] GetSelectedNodes()
        {
            return _selectedNodesCore;
        }

        public void SetSelectedNodes(IList selection)
        {
            // Items that are not nodes are dropped. For example, [nodeA, "x", nodeB] becomes
            // [nodeA, nodeB], and null becomes an empty array.
            _selectedNodesCore = selection == null ? new INodeViewModel[0] : selection.OfType<INodeViewModel>().ToArray();
            OnSelectionChanged();
        }

        /// <summary>
        /// Only the five clipboard and delete commands are re-queried here. The event is raised
        /// last, so its listeners already read the new SelectedNodes.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            NotifyOfPropertyChange(nameof(SelectedNodes));
            _copyCommand.RaiseCanExecuteChanged();
            _cutCommand.RaiseCanExecuteChanged();
            _deleteCommand.RaiseCanExecuteChanged();
            _pasteCommand.RaiseCanExecuteChanged();
            _pasteAsShortcutCommand.RaiseCanExecuteChanged();
            SelectedNodesChanged?.Invoke(this, new SelectedNodesChangedEventArgs(SelectedNodes));
        }

        /// <summary>
        /// Derived views that show no sub-items return false, which disables the mounted-files
        /// command.
        /// </summary>
        public virtual bool IsSubItemsVisible => true;

        public virtual bool CanShowDocumentPreview => true;

        protected virtual bool ShowRecycleBinNode => true;

        public ICommand AcceptCommand => _acceptCommand;

        #endregion

        #region Navigation

        /// <summary>
        /// The object is loaded, then its parents from the root down; each is opened in turn and the
        /// node is shown (opened too when openIt).
        /// </summary>
        public void ShowNode(NavigationTarget target, bool openIt, bool muteNavigationErros)
        {
            // A request made before the root has loaded is dropped, not queued.
            if (target == null || RootItem == null)
            {
                return;
            }

            var repository = _context.GetRepository();
            // The target object is loaded on the UI dispatcher before the tree is walked, so its
            // parent chain is available.
            LoadObject(repository, _viewModelContext.ConnectionListener, _dialogService.UiThreadDispatcher, target.ObjectId, obj =>
            {
                // Any validation result other than Ok stops navigation. The error is shown unless
                // muteNavigationErros is set.
                var result = NavigationProvider.CanShowObject(obj);
                if (result != NodeNavigationValidationResult.Ok)
                {
                    if (!muteNavigationErros)
                    {
                        NavigationProvider.ShowNavigationError(_dialogService, result, NavTargetType.Object);
                    }
                    return;
                }

                // Inserting at the front builds the path root first. For an object C under B under
                // A, the path is [A, B, C].
                var path = new List<Guid>();
                for (var item = obj; item != null; item = item.Parent)
                {
                    path.Insert(0, item.Id);
                }
                // The walk starts at the root node at index 0. ShowNodeByPath skips the path's
                // first id when it equals the root node's own id.
                ShowNodeByPath(RootItem, path, 0, openIt);
            });
        }

        private void ShowNodeByPath(NodeViewModel node, IList<Guid> path, int index, bool openIt)
        {
            // The root object stands for the root node itself.
            if (index < path.Count && path[index] == node.NavigationId)
            {
                index++;
            }
            // When the index reaches the end of the path, this node is the target. Example with
            // [A, B, C] from root A: A matches, so the index becomes 1; B is found; C is found at
            // index 3, which equals the count, so C is shown.
            if (index >= path.Count)
            {
                ShowNode(node, openIt);
                return;
            }

            var id = path[index];
            // Children are matched by NavigationId, the same id the path was built from.
            var child = node.Children.FirstOrDefault(c => c.NavigationId == id);
            if (child != null)
            {
                ShowNodeByPath(child, path, index + 1, openIt);
                return;
            }

            // The child is not loaded yet: the node is opened and the walk goes on once its children
            // arrive.
            Action<IList<NodeViewModel>> handler = null;
            // The handler is declared as null first, so that the lambda can refer to itself when
            // it unsubscribes.
            handler = loaded =>
            {
                var found = node.Children.FirstOrDefault(c => c.NavigationId == id);
                if (found == null)
                {
                    // When the id is not among the loaded children, the handler stays subscribed
                    // and tries again on the node's next ChildrenLoadedEvent. It unsubscribes only
                    // on success.
                    return;
                }
                node.ChildrenLoadedEvent -= handler;
                ShowNodeByPath(found, path, index + 1, openIt);
            };
            // The handler is subscribed before ShowChildren is set, in case setting it raises the
            // children-loaded event straight away.
            node.ChildrenLoadedEvent += handler;
            node.ShowChildren = true;
        }

        /// <summary>
        /// Brings a found node forward: its parents are opened and it is selected (and opened too
        /// when openIt).
        /// </summary>
        protected virtual void ShowNode(NodeViewModel node, bool openIt)
        {
            // Every visual parent, up to the root, is expanded so that the node is reachable in
            // the tree.
            for (var parent = node.VisualParent; parent != null; parent = parent.VisualParent)
            {
                parent.ShowChildren = true;
            }
            if (openIt)
            {
                node.ShowChildren = true;
            }
            // The selection is replaced directly with the single node, with the same notifications
            // SetSelectedNodes would give.
            _selectedNodesCore = new INodeViewModel[] { node };
            OnSelectionChanged();
        }

        public void SelectNode(Guid objectId)
        {
            // Errors are muted, so asking to select an object this view cannot show does nothing.
            ShowNode(new NavigationTarget(objectId), false, true);
        }

        public void Search(ISearchExpression expression, bool executeSearch)
        {
            // Only raises the event; the listeners run the search, with executeSearch telling them
            // whether to.
            UiSearchStringChanged?.Invoke(this, new UiSearchStringChangedEventArgs(expression, executeSearch));
        }

        /// <summary>
        /// Loads one object and hands it on once its data is there (on the given dispatcher); a
        /// failed load calls onFailed when given.
        /// </summary>
        public static void LoadObject(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher,
            Guid id, Action<IObject> onLoaded, Action onFailed = null, OperationPriority priority = OperationPriority.Normal)
        {
            // A new loader is created for each call with the given priority. Both the callback and
            // onFailed run through the given dispatcher.
            var loader = new ObjectsLoader(repository, connectionListener, dispatcher, priority);
            loader.Load(new[] { id }, objects =>
            {
                // An empty result counts as a failure. onFailed is also passed to the loader for
                // failures the loader reports itself.
                var obj = objects.FirstOrDefault();
                if (obj == null)
                {
                    onFailed?.Invoke();
                    return;
                }
                onLoaded(obj);
            }, onFailed);
        }

        #endregion

        #region Selection helpers

        /// <summary>
        /// The objects of the selected object nodes; a shortcut counts as its target.
        /// </summary>
        public static IObject[] GetSelectedStorageItem(INodeViewModel[] selectedNodes)
        {
            // Null in gives null out, unlike GetStorageItems, which treats null as empty.
            if (selectedNodes == null)
            {
                return null;
            }
            // Nodes whose resolved object is null are left out.
            return selectedNodes.OfType<IObjectNodeViewModel>().Select(n => n.GetRealNode().StorageItem).Where(x => x != null).ToArray();
        }

        /// <summary>
        /// The shortcut objects among the selected nodes.
        /// </summary>
        public static IObject[] GetSelectedShortCuts(INodeViewModel[] selectedNodes)
        {
            if (selectedNodes == null)
            {
                return null;
            }
            // These are the shortcut nodes' own objects, not their targets.
            return selectedNodes.OfType<ShortcutNodeViewModel>().Select(n => n.StorageItem).ToArray();
        }

        private static IEnumerable<IObject> GetStorageItems(INodeViewModel[] nodes)
        {
            // Shortcuts are not resolved here, so a shortcut contributes its own object. The
            // result is materialised with ToList, so later selection changes do not alter it.
            return (nodes ?? new INodeViewModel[0]).OfType<IObjectNodeViewModel>().Select(n => n.StorageItem).Where(x => x != null).ToList();
        }

        private IEnumerable<PathInfo> GetPathInfos(INodeViewModel[] nodes)
        {
            var storage = _viewModelContext.PilotStorage;
            var result = new List<PathInfo>();
            foreach (var item in GetStorageItems(nodes))
            {
                // Objects that have no path on the drive are skipped.
                var absolutePath = storage.GetStoragePath(item.Id);
                if (string.IsNullOrEmpty(absolutePath))
                {
                    continue;
                }
                // The absolute path is made relative to the storage before its PathInfo is looked
                // up; unknown paths give null and are left out.
                var pathInfo = storage.GetPathInfo(PathConverter.GetRelativePath(absolutePath, storage));
                if (pathInfo != null)
                {
                    result.Add(pathInfo);
                }
            }
            return result;
        }

        private INodeViewModel[] GetNodes(object parameter)
        {
            // Arrays are checked first so they pass through without copying, since an array is
            // also an IEnumerable. Any other parameter, including null or a menu's string, falls
            // back to the selection.
            switch (parameter)
            {
                case INodeViewModel[] nodes:
                    return nodes;
                case IEnumerable<INodeViewModel> enumerable:
                    return enumerable.ToArray();
                case INodeViewModel node:
                    return new[] { node };
                default:
                    return SelectedNodes;
            }
        }

        #endregion

        #region Copy, cut, paste, delete

        /// <summary>
        /// One selected object is enough to copy.
        /// </summary>
        protected virtual bool CanCopy()
        {
            return GetStorageItems(SelectedNodes).Any();
        }

        /// <summary>
        /// Every selected node must be a writable object node that is not the root; an empty
        /// selection gives false. For example, a document plus a search-result node cannot be cut.
        /// </summary>
        protected virtual bool CanCut()
        {
            var nodes = SelectedNodes;
            return nodes.Length > 0 && nodes.All(n => n is IObjectNodeViewModel o && !o.IsReadOnly && !n.IsRoot);
        }

        protected virtual bool CanDelete()
        {
            var nodes = SelectedNodes;
            // Deleting follows the same rule as cutting.
            return nodes.Length > 0 && nodes.All(n => n is IObjectNodeViewModel o && !o.IsReadOnly && !n.IsRoot);
        }

        /// <summary>
        /// The selected objects go to the clipboard; a cut also marks the nodes until they are
        /// pasted.
        /// </summary>
        protected virtual void Copy()
        {
            PutToClipboard(false);
        }

        protected virtual void Cut()
        {
            PutToClipboard(true);
        }

        private List<NodeViewModel> _cutNodes = new List<NodeViewModel>();

        private void PutToClipboard(bool cut)
        {
            // Nodes marked by an earlier cut are unmarked on any new copy or cut, because the
            // clipboard is replaced.
            foreach (var node in _cutNodes)
            {
                node.IsCut = false;
            }
            _cutNodes = new List<NodeViewModel>();

            // The clipboard gets the objects' ids (a shortcut's target) under the copied nodes'
            // format, and their Pilot links for other programs.
            var nodes = SelectedNodes.OfType<IObjectNodeViewModel>().ToList();
            var data = ClipboardCopyObjectLink.CopyObjectToClipboard(nodes, CopiedNodesDataTypeName, _context);
            ClipboardHandler.SetDataObject(data);

            if (cut)
            {
                // Only NodeViewModel instances can carry the cut mark. The list is kept so that
                // paste knows which ids to move.
                _cutNodes = nodes.OfType<NodeViewModel>().ToList();
                foreach (var node in _cutNodes)
                {
                    node.IsCut = true;
                }
            }
            // The paste commands are re-queried because the clipboard content has just changed.
            _pasteCommand.RaiseCanExecuteChanged();
            _pasteAsShortcutCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns an empty list when the format is absent or its data is not an ArrayList. Entries
        /// that are not Guids are dropped.
        /// </summary>
        private static List<Guid> GetCopiedIds()
        {
            if (!ClipboardHandler.ContainsData(CopiedNodesDataTypeName))
            {
                return new List<Guid>();
            }
            var copied = ClipboardHandler.GetData(CopiedNodesDataTypeName) as ArrayList;
            return copied == null ? new List<Guid>() : copied.ToArray().OfType<Guid>().ToList();
        }

        private IObject GetPasteTarget(INodeViewModel[] nodes)
        {
            // Exactly one node must be given; no node, or several, means there is no target.
            if (nodes == null || nodes.Length != 1)
            {
                return null;
            }
            var target = nodes[0] as IObjectNodeViewModel;
            // A shortcut resolves to its target, so pasting onto a shortcut pastes into the object
            // it points at.
            return target?.GetRealNode().StorageItem;
        }

        protected bool CanPasteCore(INodeViewModel[] nodes)
        {
            var target = GetPasteTarget(nodes);
            // The target must grant Create access to the current person.
            if (target == null || !target.CalcAccess(_context.GetRepository()).HasFlag(AccessLevel.Create))
            {
                return false;
            }
            var ids = GetCopiedIds();
            // Some ids must be copied, and the target must not be one of them. For example, copied
            // {A, B} onto target A gives false.
            return ids.Any() && !ids.Contains(target.Id);
        }

        protected bool CanPasteAsShortcutCore(INodeViewModel[] nodes)
        {
            // Pasting as a shortcut follows exactly the same rule as a normal paste.
            return CanPasteCore(nodes);
        }

        /// <summary>
        /// Cut objects move to the target; copied ones are copied there with their attributes and
        /// actual files.
        /// </summary>
        protected void PasteCore(INodeViewModel[] nodes)
        {
            // Checked again, because the clipboard or the selection may have changed since the
            // menu was queried.
            if (!CanPasteCore(nodes))
            {
                return;
            }
            var target = GetPasteTarget(nodes);
            var repository = _context.GetRepository();
            // Copied ids are resolved through the repository cache; ids missing from the cache are
            // dropped without notice.
            var objects = GetCopiedIds().Select(repository.GetCachedObject).Where(x => x != null).ToList();
            // Only nodes cut in this view instance count as cut. Ids placed on the clipboard
            // anywhere else are pasted as copies.
            var cut = _cutNodes.OfType<IObjectNodeViewModel>().Select(n => n.StorageItem.Id).ToList();

            var modifier = repository.NewModifier();
            foreach (var obj in objects)
            {
                if (cut.Contains(obj.Id))
                {
                    modifier.Move(obj.Id, target.Id);
                }
                else
                {
                    // Each copy gets a new id and the original's type and attributes. The files of
                    // its actual snapshot are added as existing files.
                    var builder = modifier.CreateObject(Guid.NewGuid(), target.Id, obj.Type.Id);
                    builder.SetAttributes(obj.Attributes);
                    foreach (var file in obj.ActualFileSnapshot.Files)
                    {
                        builder.AddExistingFile(file.Dto);
                    }
                }
            }
            // All moves and copies of one paste are applied together in a single change.
            modifier.Apply();

            // After a move, the marks are removed and the clipboard is cleared, so a second paste
            // cannot move the objects again. A pure copy leaves the clipboard in place for further
            // pastes.
            if (cut.Any())
            {
                foreach (var node in _cutNodes)
                {
                    node.IsCut = false;
                }
                _cutNodes.Clear();
                ClipboardHandler.Clear();
            }
        }

        /// <summary>
        /// A shortcut object pointing at each copied object is created in the target.
        /// </summary>
        protected void PasteAsShortcutCore(INodeViewModel[] nodes)
        {
            if (!CanPasteAsShortcutCore(nodes))
            {
                return;
            }
            var target = GetPasteTarget(nodes);
            var repository = _context.GetRepository();
            var modifier = repository.NewModifier();
            foreach (var id in GetCopiedIds())
            {
                // Each paste creates a fresh set of shortcuts with new ids, so pasting twice gives
                // two shortcuts per copied object.
                modifier.CreateShortcutObject(Guid.NewGuid(), id, target.Id);
            }
            modifier.Apply();
        }

        /// <summary>
        /// The selected objects go to the recycle bin after the user confirms.
        /// </summary>
        protected virtual void Delete()
        {
            // Checked again, since the command can run without a fresh can-execute query.
            if (!CanDelete())
            {
                return;
            }
            var objects = GetStorageItems(SelectedNodes).ToList();
            // Only an explicit true goes ahead; a cancelled or null answer stops here.
            if (_dialogService.AskDeleteConfirmation(string.Format(Resources.DeleteItemsConfirmationFormat, objects.Count)) != true)
            {
                return;
            }
            var modifier = _context.GetRepository().NewModifier();
            foreach (var obj in objects)
            {
                // Objects go to the recycle bin, not away for good; RestoreToOriginalLocation can
                // bring them back.
                modifier.MoveToRecycleBin(obj.Id);
            }
            modifier.Apply();
        }

        /// <summary>
        /// The objects move under the given parent in one change.
        /// </summary>
        protected static void Move(IEnumerable<IObject> objects, IObject parent, IProjectionsRepository repository)
        {
            // Static, so the caller supplies the repository. All moves are applied as one change.
            var modifier = repository.NewModifier();
            foreach (var obj in objects)
            {
                modifier.Move(obj.Id, parent.Id);
            }
            modifier.Apply();
        }

        #endregion

        #region Other commands

        /// <summary>
        /// Opens the new object's card for the chosen type under the node it was asked on (the
        /// view's root without one).
        /// </summary>
        protected virtual void CreateNode(CreateNodeCommandParameter parameter)
        {
            // Without a node, the new object goes under the view's root. A shortcut node resolves
            // to its target.
            var parentId = parameter.SelectedNode?.GetRealNode().StorageItem.Id ?? _rootId;
            // Type id 1 is the saved search (smart folder), which has a card of its own.
            if (parameter.TypeId == 1)
            {
                _dialogService.ShowCreateSmartFolderDialog(parentId, _context, this);
                return;
            }
            var type = _context.GetRepository().GetType(parameter.TypeId);
            // The file name from the parameter is passed on, along with whether the view shows
            // document previews.
            _dialogService.ShowCreateObjectDialog(type, parentId, null, null, _viewModelContext, this, CanShowDocumentPreview, null, parameter.Filename);
        }

        protected virtual void SetSortingToNode(INodeViewModel node, ListSortDirection direction, string propertyName)
        {
            // Nodes that cannot sort, including null, are ignored.
            if (node is ISortableObjectNodeViewModel sortable)
            {
                sortable.SetSorting(direction, propertyName);
            }
        }

        private void CopyIds(INodeViewModel[] nodes)
        {
            // One id per line. With no objects, the clipboard is left as it was.
            var ids = GetStorageItems(nodes).Select(o => o.Id.ToString()).ToList();
            if (ids.Any())
            {
                ClipboardHandler.SetText(string.Join(Environment.NewLine, ids));
            }
        }

        private void CopyFilePath()
        {
            var storage = _viewModelContext.PilotStorage;
            // Only objects that have a path on the drive contribute a line.
            var paths = GetStorageItems(SelectedNodes).Select(o => storage.GetStoragePath(o.Id)).Where(p => !string.IsNullOrEmpty(p)).ToList();
            if (paths.Any())
            {
                ClipboardHandler.SetText(string.Join(Environment.NewLine, paths));
            }
        }

        private void Navigate(INodeViewModel[] nodes)
        {
            // Only the first object node counts, resolved through a shortcut to its target.
            var node = nodes?.OfType<IObjectNodeViewModel>().FirstOrDefault();
            if (node != null)
            {
                _context.GetNavigationProvider().ShowObject(new NavigationTarget(node.GetRealNode().StorageItem.Id));
            }
        }

        private void ShowProperties(INodeViewModel[] nodes)
        {
            var node = nodes?.OfType<IObjectNodeViewModel>().FirstOrDefault();
            if (node != null)
            {
                // Unlike Navigate, this uses the node's own object, so a shortcut shows the
                // shortcut's properties.
                _dialogService.ShowObjectPropertiesDialog(node.StorageItem, this, CanShowDocumentPreview);
            }
        }

        /// <summary>
        /// The first selected object that lies on the drive is shown in the file manager.
        /// </summary>
        public void ShowMountedFiles(INodeViewModel[] nodes)
        {
            var storage = _viewModelContext.PilotStorage;
            // Takes the first selected object that has a non-empty path on the drive.
            var path = GetStorageItems(nodes).Select(o => storage.GetStoragePath(o.Id)).FirstOrDefault(p => !string.IsNullOrEmpty(p));
            if (path != null)
            {
                _dialogService.ShowAndSelectProjectFile(path);
            }
        }

        public bool CanShowMountedFiles(INodeViewModel[] selectedNodes, bool isSubItemsVisible)
        {
            var storage = _viewModelContext.PilotStorage;
            // At least one object must be on the drive, and the view must show sub-items.
            return isSubItemsVisible && GetStorageItems(selectedNodes).Any(o => !string.IsNullOrEmpty(storage.GetStoragePath(o.Id)));
        }

        /// <summary>
        /// Each selected object's files are saved under their document names to the folder the user
        /// picks, which is then shown.
        /// </summary>
        private async void SaveFiles(INodeViewModel[] nodes)
        {
            var objects = GetStorageItems(nodes).ToList();
            string folder;
            // Nothing happens when there are no objects, the dialog is cancelled, or no folder is
            // returned.
            if (!objects.Any() || _dialogService.ShowOpenDirectoryDialog(Resources.ToDisk, null, out folder) != true || string.IsNullOrEmpty(folder))
            {
                return;
            }
            try
            {
                // One file save provider serves every object in this save.
                var fileSaveProvider = _viewModelContext.ViewModelFactory.Create<IMultiSelectManager>().FileSaveProvider;
                foreach (var obj in objects)
                {
                    var document = new DocumentObject(obj, true);
                    // An object of several files keeps each file's own name.
                    var files = document.Files.Select(f => (SavableFile)new CommonSavableFile(f,
                        FileSaverUtils.GetSavableFileName(document, f, document.Files.Count > 1 ? f.Name : null))).ToList();
                    // Documents are saved one after another. An exception stops the remaining
                    // saves and is shown instead of opening the folder.
                    await fileSaveProvider.SaveFilesAsync(document, files, folder, new SDK.FileSaverOptions());
                }
                _dialogService.OpenFolderInExplorer(folder);
            }
            catch (Exception e)
            {
                _dialogService.ShowException(e);
            }
        }

        private async void SaveAsImage()
        {
            var documents = GetStorageItems(SelectedNodes).Select(x => (IDocumentObject)new DocumentObject(x, true)).ToList();
            if (!documents.Any())
            {
                return;
            }
            var viewModel = new SaveAsImageDialogViewModel(_dialogService);
            string directoryPath, quality, imageType;
            // The dialog returns the folder, quality and image type as strings.
            // ExtractOriginalImages is read from its view model afterwards.
            if (_dialogService.ShowSaveAsImageDialog(viewModel, out directoryPath, out quality, out imageType) != true)
            {
                return;
            }
            try
            {
                var multiSelectManager = _viewModelContext.ViewModelFactory.Create<IMultiSelectManager>();
                // Any failure of the asynchronous save is caught below and shown, since this
                // method is async void.
                await multiSelectManager.FileSaveProvider.SaveAsImageToDiskAsync(documents, directoryPath, quality, imageType, viewModel.ExtractOriginalImages);
            }
            catch (Exception e)
            {
                _dialogService.ShowException(e);
            }
        }

        private async void SendByEmail(INodeViewModel[] nodes)
        {
            var documents = GetStorageItems(nodes).Select(x => (IDocumentObject)new DocumentObject(x, true)).ToList();
            if (!documents.Any())
            {
                return;
            }
            try
            {
                // Failures are shown through the dialog service, because an async void method has
                // no caller to receive them.
                await _viewModelContext.ViewModelFactory.Create<IMultiSelectManager>().SendByEmailAsync(documents);
            }
            catch (Exception e)
            {
                _dialogService.ShowException(e);
            }
        }

        /// <summary>
        /// The selected documents are linked to the drive file or folder the user picks as their
        /// source (the link replaces an earlier one).
        /// </summary>
        private void UpdateSourceFile(SourceItemKind kind)
        {
            var objects = GetStorageItems(SelectedNodes).ToList();
            var storage = _viewModelContext.PilotStorage;
            // For a file, the first chosen file is used; for any other kind, the chosen folder.
            var path = kind == SourceItemKind.File
                ? _dialogService.ShowSelectSourceFileDialog(storage, Resources.LinkToSourceFileCommandCaption, false, "SourceFileLinkDialogPath", null)?.FirstOrDefault()
                : _dialogService.ShowSelectSourceFolderDialog(storage, Resources.LinkToSourceDirectoryCommandCaption, "SourceFileLinkDialogPath");
            if (!objects.Any() || string.IsNullOrEmpty(path))
            {
                return;
            }
            // A path that is not in the storage has no item id, and nothing is linked.
            var sourceId = storage.GetStorageItemId(path);
            if (sourceId == Guid.Empty)
            {
                return;
            }
            var modifier = _context.GetRepository().NewModifier();
            // An object is never linked to itself as its own source.
            foreach (var obj in objects.Where(o => o.Id != sourceId))
            {
                modifier.ReplaceSourceFileLink(obj.Id, sourceId);
            }
            modifier.Apply();
        }

        private static Guid GetSourceLinkTargetId(IObject obj)
        {
            // Takes the first relation of type Source. Without one, FirstOrDefault gives
            // Guid.Empty.
            return obj.Relations.Where(r => r.Type == RelationType.Source).Select(r => r.TargetId).FirstOrDefault();
        }

        /// <summary>
        /// The source the one selected document is linked to is shown in the file manager.
        /// </summary>
        private void ShowSourceFile()
        {
            var obj = GetStorageItems(SelectedNodes).FirstOrDefault();
            // Nothing is shown when there is no selected object, or when the source has no path on
            // the drive.
            var path = obj == null ? null : _viewModelContext.PilotStorage.GetStoragePath(GetSourceLinkTargetId(obj));
            if (!string.IsNullOrEmpty(path))
            {
                _dialogService.ShowAndSelectProjectFile(path);
            }
        }

        private void SaveProject()
        {
            // Only versionable nodes are exported.
            var nodes = SelectedNodes.OfType<IVersionableObjectNodeViewModel>().ToList();
            if (!nodes.Any())
            {
                return;
            }
            // The progress dialog is created with a total of 0 and does not close by itself when
            // the progress reaches the total.
            var progressViewModel = new Tasks.Dialogs.WorkflowEditView.AgreementTask.ProgressViewModel(0, Resources.ExportingProject)
            {
                CloseOnProgressEqualsTotal = false
            };
            var viewModel = new Dialogs.SaveProjectDialog.SaveProjectDialogViewModel(nodes, GetRootProject(nodes), _dialogService, _context,
                _viewModelContext.ConnectionListener, _viewModelContext.ViewModelFactory.Create<IMultiSelectManager>(), progressViewModel);
            // On OK the dialog service starts the export, which closes the progress when it finishes.
            if (_dialogService.ShowSaveProjectDialog(viewModel) == true)
            {
                // The progress dialog is shown only after the user confirms with OK.
                _dialogService.ShowStandaloneDialog(progressViewModel, Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions.FixedSizeDialogOptions);
            }
        }

        /// <summary>
        /// One selected node is the project exported; of several, the project they lie in (the
        /// nearest project above them, else their parent).
        /// </summary>
        private static IVersionableObjectNodeViewModel GetRootProject(IList<IVersionableObjectNodeViewModel> nodes)
        {
            if (nodes.Count == 1)
            {
                return nodes[0];
            }
            // Several nodes are resolved from the first node's visual parents. For example, nodes
            // under folder F inside project P give P; without a project, F when it is versionable,
            // else the first node.
            var first = nodes[0] as NodeViewModel;
            for (var parent = first?.VisualParent; parent != null; parent = parent.VisualParent)
            {
                if (parent is IVersionableObjectNodeViewModel project && project.Type.IsProject)
                {
                    return project;
                }
            }
            return first?.VisualParent as IVersionableObjectNodeViewModel ?? nodes[0];
        }

        private void ImportProject()
        {
            // The import receives the context, a new multi-select manager, an import manager on
            // the UI dispatcher, the connection listener and the navigation provider.
            _viewModelContext.ImportService.Import(_context, _viewModelContext.ViewModelFactory.Create<IMultiSelectManager>(),
                new DocumentImport.XpsImportManager(_dialogService.UiThreadDispatcher, _context), _viewModelContext.ConnectionListener,
                _dialogService, _context.GetNavigationProvider());
        }

        /// <summary>
        /// The report opens with the selected objects' ids as its arguments.
        /// </summary>
        private void BuildReport(DataClasses.ReportsObserving.ReportObservingItem report)
        {
            if (report == null)
            {
                return;
            }
            // The ids are boxed as objects, because the navigation target takes its arguments as
            // an object array.
            var args = GetStorageItems(SelectedNodes).Select(o => (object)o.Id).ToArray();
            // The report is opened like any object, through navigation to its id with the
            // arguments attached.
            _context.GetNavigationProvider().ShowObject(new NavigationTarget(report.Id, args));
        }

        /// <summary>
        /// Objects changed here and not yet accepted by the server (local) lose their local change
        /// after the user confirms.
        /// </summary>
        private bool CanDiscardSent(INodeViewModel[] nodes)
        {
            // Every node must be an object node in the Local state; an empty array gives false.
            return nodes.Any() && nodes.All(n => n is IObjectNodeViewModel o && o.SynchronizationState == SynchronizationState.Local);
        }

        private void DiscardSent(INodeViewModel[] nodes)
        {
            if (!CanDiscardSent(nodes))
            {
                return;
            }
            var objects = GetStorageItems(nodes).ToList();
            if (_dialogService.ShowActionConfirmationDialog(LocalizationResources.MenuDiscardSent,
                    string.Format(LocalizationResources.DiscardSentConfirmationFormat, objects.Count)) != true)
            {
                return;
            }
            // The local changes are discarded through the objects' Source data.
            _context.GetRepository().Discard(objects.Select(o => o.Source));
        }

        /// <summary>
        /// Favourites are kept as a list of object ids in the person's settings.
        /// </summary>
        private void AddToFavorites(INodeViewModel[] nodes)
        {
            // Distinct keeps an object selected twice, for example directly and through its node,
            // from being stored twice.
            var ids = GetStorageItems(nodes).Select(o => o.Id).Distinct().ToList();
            if (ids.Any())
            {
                new NavigationTreeView.FavoritesSettingsProvider(_context.GetSettingsProvider()).AppendWith(ids);
            }
        }

        private void DeleteFromFavorites(INodeViewModel[] nodes)
        {
            var favorites = new NavigationTreeView.FavoritesSettingsProvider(_context.GetSettingsProvider());
            var ids = GetStorageItems(nodes).Select(o => o.Id).Distinct().ToList();
            // Removal happens only when the settings provider agrees that these ids can be
            // removed.
            if (favorites.CanRemove(ids))
            {
                favorites.Remove(ids);
            }
        }

        /// <summary>
        /// Deleted objects go back from the recycle bin under the parent they were deleted from.
        /// </summary>
        public bool CanRestoreToOriginalLocation()
        {
            return CanRestoreToOriginalLocation(SelectedNodes);
        }

        private bool CanRestoreToOriginalLocation(INodeViewModel[] nodes)
        {
            var nodeList = (nodes ?? new INodeViewModel[0]).OfType<IObjectNodeViewModel>().ToList();
            // Every node must be a deleted object node with a recorded parent; one object whose
            // ParentId is Guid.Empty makes the whole selection fail.
            return nodeList.Any() && nodeList.All(n => n.IsDeleted && n.StorageItem.Source.ParentId != Guid.Empty);
        }

        private void RestoreToOriginalLocation(INodeViewModel[] nodes)
        {
            if (!CanRestoreToOriginalLocation(nodes))
            {
                return;
            }
            var modifier = _context.GetRepository().NewModifier();
            foreach (var obj in GetStorageItems(nodes))
            {
                // Each object goes back under the ParentId kept in its Source data, and all moves
                // are applied as one change.
                modifier.MoveFromRecycleBin(obj.Id, obj.Source.ParentId);
            }
            modifier.Apply();
        }

        /// <summary>
        /// Registration gives the one selected object the numbers of its numerators.
        /// </summary>
        private bool CanRegister()
        {
            var items = GetStorageItems(SelectedNodes).ToList();
            // Exactly one object must be selected, and the person must have Edit access to it.
            return items.Count == 1 && items[0].CalcAccess(_context.GetRepository()).HasFlag(AccessLevel.Edit);
        }

        private void Register()
        {
            if (!CanRegister())
            {
                return;
            }
            var modifier = _context.GetRepository().NewModifier();
            // The one object is edited in a single change that registers its numerators.
            modifier.EditObject(GetStorageItems(SelectedNodes).First().Id).RegisterNumerators();
            modifier.Apply();
        }

        /// <summary>
        /// The template menus hand the chosen template (or its value) as the parameter; the
        /// selected objects become the new task's attachments.
        /// </summary>
        private void AttachSelectionToTemplate(object parameter)
        {
            // A Template gives its Value; otherwise the parameter is used as a TemplateValue;
            // anything else does nothing.
            var template = (parameter as Template)?.Value ?? parameter as TemplateValue;
            if (template == null)
            {
                return;
            }
            AttachToTemplate(_viewModelContext, template, GetStorageItems(SelectedNodes), null);
        }

        /// <summary>
        /// Opens the new task or workflow of the template with the given objects and the objects of
        /// the given drive paths as its attachments.
        /// </summary>
        public static void AttachToTemplate(IViewModelContext viewModelContext, TemplateValue template, IEnumerable<IObject> objects, List<string> storagePaths)
        {
            var repository = viewModelContext.Context.GetRepository();
            // Null objects count as none.
            var attachments = (objects ?? new List<IObject>()).Select(o => o.Id).ToList();
            if (storagePaths != null)
            {
                var storage = viewModelContext.PilotStorage;
                // Drive paths that are not in the storage are dropped.
                attachments.AddRange(storagePaths.Select(p => storage.GetStorageItemId(p)).Where(id => id != Guid.Empty));
            }

            // The template's changes are cloned, so adding relations does not alter the template
            // itself.
            var changes = template.Changes.Select(c => c.Clone()).ToList();
            // Attachments go only to the change that creates an object of the template's type.
            // When the template has no such change, no attachments are added.
            var created = changes.FirstOrDefault(c => c.Old == null && c.New.TypeId == template.TypeId);
            if (created != null)
            {
                // Distinct attaches an object once, even when it is given both directly and by its
                // drive path.
                foreach (var id in attachments.Distinct())
                {
                    created.New.Relations.Add(new DRelation { Id = Guid.NewGuid(), TargetId = id, Type = RelationType.TaskInitiatorAttachments });
                }
            }

            // Keyed by each change's new object id. ToDictionary throws if two changes share an
            // id.
            var changesById = changes.ToDictionary(c => c.New.Id, c => (INChange)c);
            var type = repository.GetType(template.TypeId);
            // Workflow types open the workflow dialog; all other types open the task dialog.
            if (type.IsWorkflowType())
            {
                viewModelContext.DialogService.ShowWorkflowDialog(template.TypeId, changesById);
            }
            else
            {
                viewModelContext.DialogService.ShowTaskDialog(template.TypeId, changesById);
            }
        }

        /// <summary>
        /// Documents go to an agreement task only when each shows a file and the person may edit
        /// and agree it; otherwise the reason is shown and false returned.
        /// </summary>
        public static Task<bool> CanAttachToAgreementTask(IList<IObject> objects, IViewModelContext viewModelContext)
        {
            // Null objects are filtered out, and both Edit and Agreement access are required.
            var (canAttach, message) = TasksNext.Agreement.AttachDocumentHelper.CanAttachDocuments(
                objects.Where(o => o != null), viewModelContext.Context.GetRepository(), AccessLevel.Edit | AccessLevel.Agreement);
            if (!canAttach)
            {
                viewModelContext.DialogService.ShowError(message, Resources.AttachToTaskSubMenu);
            }
            // The check runs synchronously and returns an already completed task.
            return Task.FromResult(canAttach);
        }

        #endregion

        #region Extensions

        /// <summary>
        /// Empty here, so a plain view has no extension hot keys.
        /// </summary>
        protected virtual List<ExtensionInputBinding> GetExtensionInputBindings()
        {
            return new List<ExtensionInputBinding>();
        }

        /// <summary>
        /// The plug-ins' hot keys for the view's input bindings (the ExtensionInputBindings.Bindings
        /// attached property takes this collection); each runs ExecuteExtensionCommand with its id.
        /// </summary>
        public ObservableCollection<ExtensionInputBinding> ExtensionInputBindings =>
            _extensionInputBindings ?? (_extensionInputBindings = new ObservableCollection<ExtensionInputBinding>(GetExtensionInputBindings()));

        /// <summary>
        /// Does nothing here; derived views that supply bindings act on the id.
        /// </summary>
        protected virtual void ExecuteExtensionCommand(string commandId)
        {
        }

        protected virtual ObjectsContextMenuBase GetContextMenu()
        {
            return new ObjectsContextMenu(this, _extentions, _context);
        }

        public void BuildContextMenu(IContextMenuBuilder builder)
        {
            // The menu is created once. Later calls reuse it and only rebuild its items through
            // the builder.
            if (_contextMenu == null)
            {
                _contextMenu = GetContextMenu();
            }
            _contextMenu.BuildMenu(builder);
        }

        #endregion

        #region IOpenFileCommandContainerHost

        protected virtual bool CanOpenFile()
        {
            // Exactly one versionable node must be selected, and it must have current files.
            return SelectedNodes.OfType<IVersionableObjectNodeViewModel>().Count() == 1
                   && SelectedNodes.OfType<IVersionableObjectNodeViewModel>().First().CurrentFiles.Any();
        }

        bool IOpenFileCommandContainerHost.CanOpenFile() => CanOpenFile();

        public string GetFileExtension()
        {
            var file = SelectedNodes.OfType<IVersionableObjectNodeViewModel>().FirstOrDefault()?.CurrentFiles.FirstOrDefault();
            // The extension of the first current file; an empty string when there is none.
            return file == null ? string.Empty : System.IO.Path.GetExtension(file.Name);
        }

        /// <summary>
        /// The selected object is put on the drive (as a document) and its path there is returned.
        /// </summary>
        public Task<string> GetFilePathAsync()
        {
            var node = SelectedNodes.OfType<IVersionableObjectNodeViewModel>().FirstOrDefault();
            if (node == null)
            {
                return Task.FromResult((string)null);
            }
            var storage = _viewModelContext.PilotStorage;
            // Mounts the object as a document only when it has no drive path yet. It is mounted
            // with an empty id list and DateTime.MinValue.
            if (string.IsNullOrEmpty(storage.GetStoragePath(node.StorageItem.Id)))
            {
                storage.Mount(node.StorageItem.Id, Welletec.Pilot.VirtualFileSystem.MountTarget.Document, new List<Guid>(), DateTime.MinValue);
            }
            // The path comes back from the storage's PathExists task for the object.
            return storage.PathExists(node.StorageItem.Id);
        }

        /// <summary>
        /// Lets the user pick files to add; null when the dialog is cancelled.
        /// </summary>
        protected List<string> OpenFile()
        {
            List<string> files;
            // Several files may be picked; a cancelled dialog gives null, not an empty list.
            return _dialogService.ShowOpenFileDialog(Resources.OpenExistingFileDialogCaption, string.Empty, true, null, out files) == true ? files : null;
        }

        #endregion

        #region IContextMenuModel

        /// <summary>
        /// These read the context and view model context on every access; nothing is cached.
        /// </summary>
        public ClientFeatures ClientFeatures => _context.GetClientFeatures();
        public IProjectionsRepository Repository => _context.GetRepository();
        public IViewModelContext ViewModelContext => _viewModelContext;
        public ITaskTemplatesProvider TaskTemplatesProvider => _viewModelContext.TaskTemplatesProvider;
        public IReportsProvider ReportsProvider => _viewModelContext.ReportsProvider;
        public OpenFileCommandContainer OpenFileCommandContainer => _openFileCommandContainer;
        public CompareWithContainer CompareWithContainer => _compareWithContainer;

        public ICommand CreateNodeCommand => _createNodeCommand;
        public ICommand SortCommand => _sortCommand;
        public ICommand CopyCommand => _copyCommand;
        public ICommand CutCommand => _cutCommand;
        public ICommand PasteCommand => _pasteCommand;
        public ICommand PasteAsShortcutCommand => _pasteAsShortcutCommand;
        public virtual ICommand DeleteCommand => _deleteCommand;
        public ICommand CopyIdCommand => _copyIdCommand;
        public ICommand CopyFilePathCommand => _copyFilePathCommand;
        public ICommand NavigateCommand => _navigateCommand;
        public ICommand ShowPropertiesCommand => _showPropertiesCommand;
        public ICommand ShowSharingSettingsCommand => _showSharingSettingsCommand;
        public ICommand ShowMountedFilesCommand => _showMountedFilesCommand;
        public ICommand ShowSourceFileCommand => _showSourceFileCommand;
        public ICommand UpdateSourceFileCommand => _updateSourceFileCommand;
        public ICommand SaveFileCommand => _saveFileCommand;
        public ICommand SaveDocumentCommand => _saveDocumentCommand;
        public ICommand SaveAsImageCommand => _saveAsImageCommand;
        public ICommand SaveProjectCommand => _saveProjectCommand;
        public ICommand ImportProjectCommand => _importProjectCommand;
        public ICommand SendByEmailCommand => _sendByEmailCommand;
        public ICommand SendToDocumentMergerCommand => _sendToDocumentMergerCommand;
        public ICommand BatchPrintingSelectedElementsCommand => _batchPrintingSelectedElementsCommand;
        public ICommand UpdateBarcodeLabelsCommand => _updateBarcodeLabelsCommand;
        public ICommand BuildReportCommand => _buildReportCommand;
        public ICommand FreezeCommand => _freezeCommand;
        public ICommand UnfreezeCommand => _unfreezeCommand;
        public ICommand SubscribeToChangesCommand => _subscribeToChangesCommand;
        public ICommand UnsubscribeToChangesCommand => _unsubscribeToChangesCommand;
        public ICommand AddToFavoritesCommand => _addToFavoritesCommand;
        public ICommand DeleteFromFavoritesCommand => _deleteFromFavoritesCommand;
        public ICommand CreateObjectChatCommand => _createObjectChatCommand;
        public ICommand AttachToSimpleTaskCommand => _attachToSimpleTaskCommand;
        public ICommand AttachToWorkflowCommand => _attachToWorkflowCommand;
        public ICommand AttachToTemplateCommand => _attachToTemplateCommand;
        public ICommand RestoreToOriginalLocationCommand => _restoreToOriginalLocationCommand;
        public ICommand DiscardSentCommand => _discardSentCommand;
        public ICommand RegisterCommand => _registerCommand;

        /// <summary>
        /// The product the client runs as: the program registers its feature service (Enterprise,
        /// 3D-Storage, ...) in the container.
        /// </summary>
        public bool IsEnterprise() => _viewModelContext.ViewModelFactory.Create<IFeatureService>().IsEnterprise;
        /// <summary>
        /// A new feature service is taken from the factory on every call.
        /// </summary>
        public bool IsBim() => _viewModelContext.ViewModelFactory.Create<IFeatureService>().IsThreeDStorage;
        /// <summary>
        /// ECM is decided by the context's client features, not by the feature service.
        /// </summary>
        public bool IsEcm() => ClientFeatures == ClientFeatures.ECM;

        public bool IsTypeVisible(INType type)
        {
            // A null type is never visible; otherwise the view's type filter decides.
            return type != null && _viewProperties.TypeFilter.Matches(type.Id);
        }

        public bool IsSmartFolder(INodeViewModel[] selectedNodes)
        {
            // True when any selected node is a smart folder.
            return selectedNodes != null && selectedNodes.Any(x => x is SmartFolderViewModel);
        }

        /// <summary>
        /// True when every selected object lies inside a project (a project folder or file).
        /// </summary>
        public bool IsInProjectContext(INodeViewModel[] selectedNodes)
        {
            var items = GetStorageItems(selectedNodes).ToList();
            // Every selected object must be a project file or folder; no objects gives false.
            return items.Any() && items.All(o => o.Type.IsProjectFileOrFolder());
        }

        public SourceItemKind? GetSourceFileLinkKind(INodeViewModel[] selectedNodes)
        {
            var items = GetStorageItems(selectedNodes).ToList();
            if (items.Count != 1)
            {
                return null;
            }
            // The kind of the item the document's source link points at; null without a link.
            var targetId = GetSourceLinkTargetId(items[0]);
            if (targetId == Guid.Empty)
            {
                return null;
            }
            var target = _context.GetRepository().GetCachedObject(targetId);
            // For example, a source that is a project folder gives Directory. A file, or a target
            // missing from the cache, gives File.
            return target != null && ProjectionsRepository.IObjectExtensions.IsProjectFolder(target) ? SourceItemKind.Directory : SourceItemKind.File;
        }

        /// <summary>
        /// Documents (objects with files, not drive files or folders themselves) may be linked to
        /// their source on the drive.
        /// </summary>
        public bool CanShowSourceFile(INodeViewModel[] selectedNodes)
        {
            var items = GetStorageItems(selectedNodes).ToList();
            // Every selected object's type must have files and must not be a project file or
            // folder; no objects gives false.
            return items.Any() && items.All(o => o.Type.HasFiles && !o.Type.IsProjectFileOrFolder());
        }

        public virtual bool CanShowFavoritesMenu() => GetStorageItems(SelectedNodes).Any();
        public virtual bool CanShowCopyMenu() => CanCopy();
        public virtual bool CanShowCutMenu() => CanCut();
        /// <summary>
        /// The paste menus use the selection itself as the paste target.
        /// </summary>
        public virtual bool CanShowPasteMenu() => CanPasteCore(SelectedNodes);
        public virtual bool CanShowPasteAsShortcutMenu() => CanPasteAsShortcutCore(SelectedNodes);
        public virtual bool CanShowDeleteMenu() => CanDelete();
        public virtual bool CanShowCopyObjectIdMenu() => GetStorageItems(SelectedNodes).Any();
        /// <summary>
        /// Passes true, so the copy-path menu does not depend on IsSubItemsVisible.
        /// </summary>
        public virtual bool CanShowCopyFilePathMenu() => CanShowMountedFiles(SelectedNodes, true);
        /// <summary>
        /// Freeze is shown when any selected object is not frozen, and unfreeze when any is frozen;
        /// a mixed selection shows both.
        /// </summary>
        public virtual bool CanShowFreeze() => GetStorageItems(SelectedNodes).Any(o => o.StateInfo.State != ObjectState.Frozen);
        public virtual bool CanShowUnfreeze() => GetStorageItems(SelectedNodes).Any(o => o.StateInfo.State == ObjectState.Frozen);
        public virtual bool CanSaveDocument() => SelectedNodes.AllSavable();
        /// <summary>
        /// Exactly one node must be selected, and it must be an object node.
        /// </summary>
        public virtual bool CanNavigate() => SelectedNodes.Length == 1 && SelectedNodes[0] is IObjectNodeViewModel;
        public virtual bool CanImportProject() => IsInProjectContext(SelectedNodes);
        public virtual bool CanBatchPrinting() => SelectedNodes.AllObjectsOfXpsOrPdfType();
        /// <summary>
        /// Exactly one node must be selected, and its barcode labels must be configured.
        /// </summary>
        public virtual bool CanUpdateBarcodeLabels() => SelectedNodes.Length == 1 && Commands.UpdateBarcodeLabelsCommand.HasBarcodeLabelsConfiguration(SelectedNodes[0]);

        #endregion
    }
}
