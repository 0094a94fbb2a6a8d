/*
 * Backs the panel that lists the files and folders attached to one storage object. Child objects
 * become DocumentFileNodeViewModel nodes, and the current selection drives the context menu, the
 * toolbar and every command's can-execute check. Files and folders picked in a dialog or pasted
 * from the clipboard are written into the repository one item at a time, and folders are walked
 * recursively. Storage change notifications reach the nodes through a UI-thread dispatcher
 * registered in the constructor. Dispose ends that forwarding and drops the settings subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.FilesContextMenu;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.PilotStorage;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.PluginLoader;
using Welletec.Pilot.PluginObjects.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Toolbar;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Commands;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Welletec.Pilot.PluginLoader.ClientHost.Toolbar;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Utils;
using Microsoft.Practices.Prism.Commands;
using NotificationTrigger = Welletec.Pilot.VirtualFileSystem.ProjectItems.NotificationTrigger;


namespace Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView
{
    /// <summary>
    /// Base view model for a files panel. Many ...Visible methods return false here, and subclasses
    /// override them, GetContextMenu and BuildToolbar to enable their own features. Equality
    /// depends on a per-instance id, not on the storage item.
    /// </summary>
    public class DocumentFilesViewModelBase : ObjectNodeViewModel, IDocumentFilesContextMenuModel, IOpenFileCommandContainerHost, ISettingsListener, IProjectItemStateListener, IDisposable
    {
        private readonly ICommandsController _commandsController;
        private DocumentFilesContextMenu _documentFilesContextMenu;
        protected readonly IContextWrapper _context;
        /// <summary>
        /// Backing array for SelectedNodes. When set through SetSelectedNodes it is either null or
        /// holds at least one node, never an empty array.
        /// </summary>
        protected DocumentFileNodeViewModel[] _selectedNodesCore;
        /// <summary>
        /// Each DelegateStorageCommand wraps a command taken from the commands controller. They are
        /// all built in InitializeCommands on the same selection closures.
        /// </summary>
        protected DelegateStorageCommand _unlockCommand;
        protected DelegateStorageCommand _unlockUnmountedCommand;
        protected DelegateStorageCommand _publishAndCommitCommand;
        protected DelegateStorageCommand _publishWithReasonAndCommitCommand;
        protected DelegateStorageCommand _appendPublishAndCommitCommand;
        private DelegateStorageCommand _getLatestVersionCommand;
        private DelegateStorageCommand _commitCommand;
        protected DelegateStorageCommand _copyLinkCommand;
        protected DelegateStorageCommand _showPropertiesDialogCommand;
        protected DelegateStorageCommand _showChatCommand;
        private DelegateStorageCommand _discardCommand;
        private DelegateStorageCommand _revertCommand;
        private DelegateStorageCommand _downloadCommand;
        protected DelegateStorageCommand _sharingSettingsCommand;
        protected DelegateStorageCommand _showHistoryCommand;
        protected DelegateStorageCommand _subscribeCommand;
        protected DelegateStorageCommand _unsubscribeCommand;
        protected DelegateStorageCommand _freezeCommand;
        protected DelegateStorageCommand _unfreezeCommand;
        protected DelegateStorageCommand _lockCommand;
        private DelegateStorageCommand _stateCommand;
        /// <summary>
        /// These DelegateCommands run local methods of this class instead of controller commands.
        /// </summary>
        private DelegateCommand _addSourceFileCommand;
        private DelegateCommand _removeSourceFileCommand;
        private DelegateCommand _showOnDiskCommand;
        private DelegateCommand _copyFileCommand;
        private DelegateCommand _pasteFileCommand;
        private DelegateCommand _cutFileCommand;
        /// <summary>
        /// Created once in the constructor. It calls back into this instance through the explicit
        /// IOpenFileCommandContainerHost members below.
        /// </summary>
        private readonly OpenFileCommandContainer _openFileCommandContainer;
        private DelegateCommand _updateFileAttributesCommand;
        private readonly ISettingsProvider _settingsProvider;
        /// <summary>
        /// Receives storage state callbacks for this instance. It is disposed in Dispose.
        /// </summary>
        private ProjectItemStateListenerDispatcher _dispatcher;
        /// <summary>
        /// Random per instance and used by Equals and GetHashCode, so two view models over the same
        /// storage item are never equal.
        /// </summary>
        private readonly Guid _modelId;
        /// <summary>
        /// _commandsController must be assigned before InitializeCommands runs, because each
        /// DelegateStorageCommand takes the controller's command when it is constructed. _context
        /// is assigned afterwards, which is fine because the command delegates read it only when
        /// they execute.
        /// </summary>
        public DocumentFilesViewModelBase(IObject storageItem, IViewModelContext viewModelContext)
            : base(storageItem, viewModelContext, new NodeViewModelFactory(), DummyNodeViewModelBehavior.Factory, new ObjectsViewProperties(new PilotStorageTypeFilter(viewModelContext.Context, viewModelContext.DialogService.UiThreadDispatcher), true, null), null)
        {
            _commandsController = viewModelContext.CommandsController;
            ExtensionsObserver = viewModelContext.ExtensionsObserver;
            PilotStorage = viewModelContext.PilotStorage;

            _openFileCommandContainer = new OpenFileCommandContainer(this);
            InitializeCommands();
            _context = viewModelContext.Context;
            ShowChildren = true;
            _settingsProvider = _context.GetSettingsProvider();
            // This subscription lets Notify refresh the update-attributes command when that
            // setting changes. Dispose removes it.
            _settingsProvider.Subscribe(DefaultSettingsFeatures.DocsAutoFillFeatureKey, this);

            // State callbacks reach this instance through the dispatcher, which is built on the UI
            // thread dispatcher. It hands nothing on once Dispose has run.
            _dispatcher = new ProjectItemStateListenerDispatcher(this, viewModelContext.DialogService.UiThreadDispatcher, 6);
            // Registers the dispatcher, not this object, with the storage. Callbacks therefore
            // reach the FileAdded/FileStateChanged family below through it.
            viewModelContext.PilotStorage.AddItemStateListener(_dispatcher);
            _modelId = Guid.NewGuid();
        }

        /// <summary>
        /// Built on first access and then cached. GetContextMenu is virtual so a subclass can
        /// supply its own menu type.
        /// </summary>
        protected DocumentFilesContextMenu DocumentFilesContextMenu => _documentFilesContextMenu ?? (_documentFilesContextMenu = GetContextMenu());

        protected virtual DocumentFilesContextMenu GetContextMenu()
        {
            return new DocumentFilesContextMenu(this, _context);
        }


        /// <summary>
        /// The null check matters only if an override of GetContextMenu returns null.
        /// </summary>
        public void BuildContextMenu(Welletec.Pilot.VisualElements.Tools.IContextMenuBuilder contextMenuBuilder)
        {
            DocumentFilesContextMenu?.BuildMenu(contextMenuBuilder);
        }

        /// <summary>
        /// Each read builds a new collection: the built-in buttons come first, then every plugin
        /// toolbar in turn. OnSelectionChanged raises a change for this property, so bindings
        /// re-read it and the toolbar is rebuilt for the new selection.
        /// </summary>
        public ObservableCollection<object> ToolbarItems
        {
            get
            {
                var items = new ObservableCollection<object>();
                var builder = new ToolbarBuilder(items);
                BuildToolbar(builder);

                // Plugin toolbars are the IToolbar<DocumentFilesContext> services found by the
                // extensions observer. The list may be empty, in which case only the built-in
                // buttons appear.
                var pluginsToolbars = ExtensionsObserver.GetService<IToolbar<DocumentFilesContext>>().ToList();
                foreach (var toolbar in pluginsToolbars)
                {
                    // A null selection becomes an empty list. A node's path is turned into an
                    // absolute path when it has path info, and otherwise passed as null.
                    var selectedFiles = (SelectedNodes ?? new DocumentFileNodeViewModel[0]).Select(x => DataObjects.Create(x.StorageItem, x.FileState, x.GetPathInfo() is null ? null :  PathConverter.GetAbsolutePath(x.GetPathInfo().Path, PilotStorage))).ToList();
                    // The context gives the plugin the document itself, the selected files,
                    // whether anything is selected, the mount state and the usage kind.
                    var toolbarContext =
                        new DocumentFilesContext(DataObjects.Create(StorageItem), selectedFiles, selectedFiles.Any(), IsMounted, DocumentFilesUsage);
                    // The per-plugin builder is disposed as soon as that plugin's Build call
                    // returns.
                    using (var toolbarBuilder = new PluginToolbarBuilder<DocumentFilesContext>(builder, toolbar, toolbarContext))
                        toolbar.Build(toolbarBuilder, toolbarContext);
                }

                return items;
            }
        }

        /// <summary>
        /// Children that are not DocumentFileNodeViewModel are skipped.
        /// </summary>
        public void InvalidatePublishDates()
        {
            foreach (var node in _children)
            {
                DocumentFileNodeViewModel documentFile = node as DocumentFileNodeViewModel;
                if (documentFile != null)
                {
                    documentFile.InvalidatePublishDate();
                }
            }
        }

        
        /// <summary>
        /// Wraps each child object with CreateNode, appends it to _children, and returns only the
        /// newly created nodes.
        /// </summary>
        protected override IList<NodeViewModel> AddChildren(IEnumerable<IObject> childObjects)
        {
            var nodes = childObjects.Select(child => (NodeViewModel) CreateNode(child)).ToList();
            foreach (var node in nodes)
                _children.Add(node);
            return nodes;
        }

        /// <summary>
        /// Every regular child node shares this view model's context, node factory, behavior
        /// factory and view properties.
        /// </summary>
        protected NodeViewModel CreateNode(IObject obj)
        {
            return new DocumentFileNodeViewModel(obj, _viewModelContext, _nodeFactory, _behaviorFactory, _viewProperties);
        }

        /// <summary>
        /// Same arguments as CreateNode, but produces the temporary node type that
        /// AddTempSourceFile uses.
        /// </summary>
        private TempDocumentFileNodeViewModel CreateTempNode(IObject obj)
        {
            return new TempDocumentFileNodeViewModel(obj, _viewModelContext, _nodeFactory, _behaviorFactory, _viewProperties);
        }


        /// <summary>
        /// A null or empty selection is stored as null, so consumers test for null and not for
        /// length zero. Cast throws InvalidCastException if an item is not a
        /// DocumentFileNodeViewModel.
        /// </summary>
        public void SetSelectedNodes(IList selection)
        {
            SelectedNodes = selection == null || selection.Count == 0 ? null : selection.Cast<DocumentFileNodeViewModel>().ToArray();
        }

        public DocumentFileNodeViewModel[] SelectedNodes
        {
            get => _selectedNodesCore;
            // Order matters: the value is stored first, so the change notification and
            // OnSelectionChanged both see the new selection.
            protected set
            {
                _selectedNodesCore = value;
                NotifyOfPropertyChange(() => SelectedNodes);
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// The item counts as mounted when the storage returns a non-empty path for its id.
        /// </summary>
        public bool IsMounted => !string.IsNullOrEmpty(_viewModelContext.PilotStorage.GetStoragePath(StorageItem.Id));

        /// <summary>
        /// The command properties below expose the fields as ICommand for binding. They are valid
        /// only after InitializeCommands has run in the constructor.
        /// </summary>
        public ICommand StateCommand => _stateCommand;

        public ICommand UnlockCommand => _unlockCommand;

        public ICommand GetLatestVersionCommand => _getLatestVersionCommand;

        public ICommand CommitCommand => _commitCommand;
        

        public ICommand DiscardCommand => _discardCommand;

        public ICommand RevertCommand => _revertCommand;

        public ICommand DownloadCommand => _downloadCommand;

        public ICommand SharingSettingsCommand => _sharingSettingsCommand;

        public ICommand ShowHistoryCommand => _showHistoryCommand;

        public ICommand SubscribeCommand => _subscribeCommand;

        public ICommand UnsubscribeCommand => _unsubscribeCommand;

        public ICommand FreezeCommand => _freezeCommand;

        public ICommand UnfreezeCommand => _unfreezeCommand;

        public ICommand LockCommand => _lockCommand;

        public ICommand CopyLinkCommand => _copyLinkCommand;

        public ICommand ShowPropertiesDialogCommand => _showPropertiesDialogCommand;

        public ICommand ShowChatCommand => _showChatCommand;

        public ICommand PublishAndCommitCommand => _publishAndCommitCommand;

        public ICommand PublishWithReasonAndCommitCommand => _publishWithReasonAndCommitCommand;

        public ICommand AppendPublishAndCommitCommand => _appendPublishAndCommitCommand;

        public ICommand AddSourceFileCommand => _addSourceFileCommand;

        public ICommand RemoveSourceFileCommand => _removeSourceFileCommand;

        public OpenFileCommandContainer OpenFileCommandContainer => _openFileCommandContainer;


        public ICommand CopyFileCommand => _copyFileCommand;

        public ICommand PasteFileCommand => _pasteFileCommand;

        public ICommand CutFileCommand => _cutFileCommand;

        /// <summary>
        /// The StateCommand, GetLatestVersion, Commit, Discard, Revert and Download visibility
        /// checks delegate to the wrapped command's IsVisible. The virtual ones return false until
        /// a subclass enables them.
        /// </summary>
        public bool StateVisible()
        {
            return _stateCommand.IsVisible();
        }

        public virtual bool UnlockVisible()
        {
            return false;
        }

        public virtual bool LockVisible()
        {
            return false;
        }

        public bool GetLatestVersionVisible()
        {
            return _getLatestVersionCommand.IsVisible();
        }

        public bool CommitVisible()
        {
            return _commitCommand.IsVisible();
        }

        public bool DiscardVisible()
        {
            return _discardCommand.IsVisible();
        }

        public bool RevertVisible()
        {
            return _revertCommand.IsVisible();
        }

        public bool DownloadVisible()
        {
            return _downloadCommand.IsVisible();
        }
        
        public virtual bool ShareSettingsVisible()
        {
            return false;
        }

        public virtual bool ShowHistoryVisible()
        {
            return false;
        }

        public virtual bool SubscribeVisible()
        {
            return false;
        }

        public virtual bool UnsubscribeVisible()
        {
            return false;
        }

        public virtual bool FreezeVisible()
        {
            return false;
        }

        public virtual bool UnfreezeVisible()
        {
            return false;
        }

        public virtual bool PublishAndCommitVisible()
        {
            return false;
        }

        public virtual bool AppendPublishAndCommitVisible()
        {
            return false;
        }

        public virtual bool ShowChatDialogVisible()
        {
            return false;
        }

        public virtual bool ShowPropertiesDialog()
        {
            return false;
        }

        public virtual bool CopyLinkVisible()
        {
            return false;
        }

        /// <summary>
        /// Copy, paste and cut are always visible in this class. Whether they can run is decided by
        /// their can-execute methods.
        /// </summary>
        public bool CopyFileVisble()
        {
            return true;
        }

        public bool PasteFileVisible()
        {
            return true;
        }
               

        public virtual bool CutFileVisible()
        {
            return true;
        }

        public IExtensionsObserver ExtensionsObserver { get; }
        
        public IPilotStorage PilotStorage { get; }

        /// <summary>
        /// Passed to plugin toolbars in DocumentFilesContext. Subclasses override it to describe a
        /// different usage.
        /// </summary>
        public virtual DocumentFilesUsage DocumentFilesUsage => DocumentFilesUsage.Document;


        public virtual bool PublishVisible()
        {
            return false;
        }

        /// <summary>
        /// The base version only invalidates ToolbarItems. Overrides should keep calling it so the
        /// toolbar keeps following the selection.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            NotifyOfPropertyChange(() => ToolbarItems);
        }

        /// <summary>
        /// Button ids are fixed strings. The update-attributes button is added only when
        /// SupportsUpdateFileAttributes is true.
        /// </summary>
        protected virtual void BuildToolbar(ToolbarBuilder builder)
        {
            builder.AddButtonItem("tbiAddSourceFile").WithCommand(_addSourceFileCommand);
            builder.AddButtonItem("tbiRemoveSourceFile").WithCommand(_removeSourceFileCommand);
            builder.AddButtonItem("tbiShowOnDisk").WithCommand(_showOnDiskCommand);
            if (SupportsUpdateFileAttributes)
            {
                builder.AddButtonItem("tbiUpdateFileAttributes").WithCommand(_updateFileAttributesCommand);
            }
        }

        protected virtual bool SupportsUpdateFileAttributes => true;

        /// <summary>
        /// Mounts unconditionally and passes this item's own id in the list, unlike the private
        /// Mount, which mounts only when unmounted and passes an empty list.
        /// </summary>
        protected void ShowOnDisk()
        {
            _viewModelContext.PilotStorage.Mount(StorageItem.Id, MountTarget.Document, new List<Guid> { StorageItem.Id }, DateTime.MinValue);
        }

        /// <summary>
        /// Raises CanExecuteChanged for the local commands and the unlock command. The
        /// null-conditional on the update-attributes command allows it to be absent.
        /// </summary>
        protected virtual void InvalidateCommands()
        {
            _removeSourceFileCommand.RaiseCanExecuteChanged();
            _addSourceFileCommand.RaiseCanExecuteChanged();
            _openFileCommandContainer.RaiseCanExecuteChanged();
            _unlockCommand.RaiseCanExecuteChanged();
            _updateFileAttributesCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The three closures read SelectedNodes each time they are called, so the storage commands
        /// follow selection changes without being rebuilt.
        /// </summary>
        protected void InitializeCommands()
        {
            _addSourceFileCommand = new DelegateCommand(AddSourceFile, CanAddSourceFile) { Caption = Resources.AddSourceFileCaption, Icon = Icons.Instance.PlusIcon };
            _removeSourceFileCommand = new DelegateCommand(RemoveSourceFile, CanRemoveSourceFile) { Caption = VisualElements.Properties.Resources.DeleteString, Icon = Icons.Instance.RecycleBinIcon };
            _copyFileCommand = new DelegateCommand(CopyFile, CanCopyFile) { Caption = "Copy" };
            _pasteFileCommand = new DelegateCommand(PasteFile, CanPasteFile) { Caption = "Paste" };
            _cutFileCommand = new DelegateCommand(CutFile, CanCutFile) { Caption = "Cut" };
            _showOnDiskCommand = new DelegateCommand(ShowOnDisk) { Caption = Resources.OpenProjectFiles, Icon = Icons.Instance.ShowFilesOnDiskIcon };
            _updateFileAttributesCommand = new DelegateCommand(UpdateFilesAttributes, CanUpdateFilesAttributes) { Caption = ProjectionsRepository.Properties.Resources.UpdateFilesAttributes, Icon = Icons.Instance.UpdateBarcodeLabelsIcon };
            // Nodes without path info are dropped, so the path list can be shorter than the
            // selection.
            Func<IEnumerable<PathInfo>> getPaths = () => SelectedNodes == null
                ? new List<PathInfo>()
                : SelectedNodes.Select(x => x.GetPathInfo()).Where(x => x != null);
            // Returns a list copied at call time. It is empty when nothing is selected.
            Func<IEnumerable<IObject>> getStorageItems = () =>
            {
                if(SelectedNodes == null)
                {
                    return new List<IObject>();
                }
                return SelectedNodes.Select(node => node.StorageItem).ToList();
            };
            // Storage commands can run only when something is selected and no selected node is
            // removed.
            Func<bool> canExecuteFunc = () => SelectedNodes != null && SelectedNodes.All(x => !x.IsRemoved);

            // The publish commands also require CanPublish: exactly one selected node, not
            // Virtual, not removed, and with Freeze access.
            Func<bool> canPublishFunc = () => canExecuteFunc() && CanPublish();
            _unlockCommand = new DelegateStorageCommand(_commandsController.UnlockCommand, getPaths, getStorageItems, canExecuteFunc);
            _getLatestVersionCommand = new DelegateStorageCommand(_commandsController.GetLatestVersionCommand, getPaths, getStorageItems, canExecuteFunc);
            _commitCommand = new DelegateStorageCommand(_commandsController.CommitCommand, getPaths, getStorageItems, canExecuteFunc);
            _copyLinkCommand = new DelegateStorageCommand(_commandsController.CopyLinkCommand, getPaths, getStorageItems, canExecuteFunc);
            _showPropertiesDialogCommand = new DelegateStorageCommand(_commandsController.ShowPropertiesCommand, getPaths, getStorageItems, canExecuteFunc);
            _showChatCommand = new DelegateStorageCommand(_commandsController.ShowChatCommand, getPaths, getStorageItems, canExecuteFunc);
            _discardCommand = new DelegateStorageCommand(_commandsController.DiscardCommand, getPaths, getStorageItems, canExecuteFunc);
            _revertCommand = new DelegateStorageCommand(_commandsController.RevertCommand, getPaths, getStorageItems, canExecuteFunc);
            _downloadCommand = new DelegateStorageCommand(_commandsController.DownloadCommand, getPaths, getStorageItems, canExecuteFunc);
            _sharingSettingsCommand = new DelegateStorageCommand(_commandsController.SharingSettingsCommand, getPaths, getStorageItems, canExecuteFunc);
            _showHistoryCommand = new DelegateStorageCommand(_commandsController.ShowHistoryCommand, getPaths, getStorageItems, canExecuteFunc);
            _subscribeCommand = new DelegateStorageCommand(_commandsController.SubscribeCommand, getPaths, getStorageItems, canExecuteFunc);
            _unsubscribeCommand = new DelegateStorageCommand(_commandsController.UnsubscribeCommand, getPaths, getStorageItems, canExecuteFunc);
            _freezeCommand = new DelegateStorageCommand(_commandsController.FreezeCommand, getPaths, getStorageItems, canExecuteFunc);
            _unfreezeCommand = new DelegateStorageCommand(_commandsController.UnfreezeCommand, getPaths, getStorageItems, canExecuteFunc);
            _lockCommand = new DelegateStorageCommand(_commandsController.LockCommand, getPaths, getStorageItems, canExecuteFunc);
            // The state command wraps the controller's DescriptionCommand.
            _stateCommand = new DelegateStorageCommand(_commandsController.DescriptionCommand, getPaths, getStorageItems, canExecuteFunc);
            _publishAndCommitCommand = new DelegateStorageCommand(_commandsController.PublishAndCommitCommand, getPaths, getStorageItems, canPublishFunc);
            _publishWithReasonAndCommitCommand = new DelegateStorageCommand(_commandsController.PublishWithReasonAndCommitCommand, getPaths, getStorageItems, canPublishFunc);
            _appendPublishAndCommitCommand = new DelegateStorageCommand(_commandsController.AppendPublishAndCommitCommand, getPaths, getStorageItems, canPublishFunc);
        }

        /// <summary>
        /// Cutting needs at least one selected node.
        /// </summary>
        protected virtual bool CanCutFile()
        {
            return SelectedNodes != null && SelectedNodes.Any();
        }

        /// <summary>
        /// Mounts first so the selected items have paths on disk. It then asks the storage for
        /// those paths and puts them on the clipboard marked as cut (true). The continuation uses
        /// the current synchronization context, so this must be called on a thread that has one,
        /// such as the UI thread; otherwise FromCurrentSynchronizationContext throws.
        /// </summary>
        protected virtual void CutFile()
        {
            Mount();
            var ids = SelectedNodes.Select(x => x.Id).ToList();

            _viewModelContext.PilotStorage.PathExists(ids).ContinueWith(task =>
            {
                ClipboardHandler.CopyFileToClipboard(task.Result, true);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Paste is enabled whenever the clipboard holds a file drop list, regardless of selection.
        /// </summary>
        private bool CanPasteFile()
        {
            return ClipboardHandler.ContainsFileDropList();
        }

        /// <summary>
        /// Returns silently when the clipboard has no file drop data or the list is null.
        /// </summary>
        protected virtual void PasteFile()
        {
            var data = ClipboardHandler.GetDataObject();
            if (data == null || !data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            var files = (string[])data.GetData(DataFormats.FileDrop);
            if (files == null)
            {
                return;
            }

            var cut = ClipboardHandler.IsCut(data);
            List<string> pastedFiles = new List<string>();
            // For a cut, this blocks on the storage path of this document and drops files whose
            // parent folder equals that path. For example, with the path D, D\a.txt is skipped and
            // E\b.txt is kept, so pasting back into the same document neither duplicates nor
            // deletes a file.
            if (cut)
            {
                Mount();
                var pilotPathTask = _viewModelContext.PilotStorage.PathExists(StorageItem.Id);
                var currentPath = pilotPathTask.Result;
                pastedFiles.AddRange(files.Where(file => Path.GetDirectoryName(file) != currentPath));
            }
            else
            {
                pastedFiles = files.ToList();
            }

            // Every entry is wrapped in a FileInfo, even folders. The add path checks
            // File.GetAttributes, so folder entries are still created as folders.
            var addedFiles = AddSourceFilesCore(pastedFiles.Select(x => new FileInfo(x)).ToList<FileSystemInfo>());

            // A copy ends here. A cut goes on to delete from disk only the entries that were added
            // successfully, so an entry that failed with FileNotFoundException is left in place.
            if (!cut)
            {
                return;
            }

            foreach (var x in addedFiles)
            {
                var attributes = File.GetAttributes(x);
                if (attributes.HasFlag(FileAttributes.Directory))
                {
                    Directory.Delete(x, true);
                }
                else
                {
                    File.Delete(x);
                }
            }

            // The clipboard is cleared only after a cut, so a copied file list can be pasted
            // again.
            ClipboardHandler.Clear();
        }

        /// <summary>
        /// Copying needs at least one selected node.
        /// </summary>
        private bool CanCopyFile()
        {
            return SelectedNodes != null && SelectedNodes.Any();
        }

        /// <summary>
        /// Same flow as CutFile, but the paths go to the clipboard marked as a copy (false).
        /// </summary>
        protected virtual void CopyFile()
        {
            Mount();
            var ids = SelectedNodes.Select(x => x.Id).ToList();

            _viewModelContext.PilotStorage.PathExists(ids).ContinueWith(task =>
            {
                ClipboardHandler.CopyFileToClipboard(task.Result, false);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Mounts the whole document with an empty id list, and only when it is not mounted yet.
        /// </summary>
        private void Mount()
        {
            if (!IsMounted)
            {
                _viewModelContext.PilotStorage.Mount(StorageItem.Id, MountTarget.Document, new List<Guid>(), DateTime.MinValue);
            }
        }

        /// <summary>
        /// Asks for confirmation showing the number of selected items, then moves every selected
        /// item to the recycle bin through a single modifier with one Apply.
        /// </summary>
        protected virtual void RemoveSourceFile()
        {
            if (SelectedNodes == null)
            {
                return;
            }
            if (SelectedNodes.Length == 0)
            {
                return;
            }

            var question = string.Format(Resources.DeleteItemsConfirmationFormat, SelectedNodes.Length);
            if (_dialogService.AskDeleteConfirmation(question) is false)
            {
                return;
            }

            var modifier = _context.GetRepository().NewModifier();
            foreach (var item in SelectedNodes)
                modifier.MoveToRecycleBin(item.Id);
            modifier.Apply();
        }

        /// <summary>
        /// The picked files are added only when the dialog result is exactly true.
        /// </summary>
        protected virtual void AddSourceFile()
        {
            var filters = Resources.OpenDocumentSupportedTypes + @" (*.*)|*.*";
            var caption = Resources.OpenExistingFileDialogCaption;
            List<string> openedFiles;
            if (_dialogService.ShowOpenFileDialog(caption, filters, true, null, out openedFiles) != true)
            {
                return;
            }
            AddSourceFilesCore(openedFiles.Select(x => new FileInfo(x)).ToList<FileSystemInfo>());
        }

        /// <summary>
        /// Builds objects under DObject.RootId from pending changes. This method does not call
        /// Apply on the modifier. Each object is wrapped in a PObject initialised from the change
        /// and shown as a temp node. Folders get no file attached, and ShowChildren is switched
        /// off.
        /// </summary>
        public void AddTempSourceFile(List<FileSystemInfo> paths)
        {
            var repository = _context.GetRepository();
            var modifier = repository.NewModifier();
            foreach (FileSystemInfo path in paths)
            {
                string title = path.Name;
                var id = Guid.NewGuid();
                IObjectChangeBuilder builder;
                if (File.GetAttributes(path.FullName).HasFlag(FileAttributes.Directory))
                {
                    builder = modifier.CreateProjectFolder(id, DataClasses.DObject.RootId, title);
                }
                else
                {
                    builder = modifier.CreateProjectFile(id, DataClasses.DObject.RootId, title);
                    builder.AddFile(new DocumentInfo(path.FullName), _context.GetFileStorage());
                }
                var obj = new PObject(builder.Change.New.Id, repository, _dialogService.UiThreadDispatcher);
                obj.Init(builder.Change.New, true);
                ShowChildren = false;
                var projectItem = CreateTempNode(obj);
                Children.Add(projectItem);
            }
        }
        
        /// <summary>
        /// Each top-level entry is added on its own. A FileNotFoundException is shown as an error
        /// and that entry is skipped while the rest continue. Other exceptions propagate. The
        /// returned full names are what PasteFile deletes after a cut.
        /// </summary>
        protected virtual IEnumerable<string> AddSourceFilesCore(List<FileSystemInfo> files)
        {
            var result = new List<string>();
            if (!files.Any())
            {
                return result;
            }
            var repository = _context.GetRepository();
            foreach (var item in files)
            {
                try
                {
                    AddSourceFile(repository, item, StorageItem.Id);
                    result.Add(item.FullName);
                }
                catch (FileNotFoundException exception)
                {
                    _viewModelContext.DialogService.ShowError(string.Format(Resources.FileNotFoundException, exception.FileName), additionalContent: Resources.FileNotFoundExceptionAdditional);
                }
            }
            return result;
        }

        /// <summary>
        /// Uses one modifier per item and applies it before recursing, so a folder exists before
        /// its children name it as parent. File content is opened lazily with FileShare.ReadWrite,
        /// so files held open by other programs can still be read. Example: folder A containing
        /// a.txt and B\c.txt creates A under the document, then a.txt and B under A, then c.txt
        /// under B, with four Apply calls.
        /// </summary>
        private void AddSourceFile(IProjectionsRepository repository, FileSystemInfo file, Guid parentId)
        {
            var modifier = repository.NewModifier();
            string title = file.Name;
            var documentInfo = new DocumentInfo(file.Name, () => File.Open(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), DateTime.UtcNow, DateTime.UtcNow,
                    DateTime.UtcNow);
            var id = Guid.NewGuid();
            if (File.GetAttributes(file.FullName).HasFlag(FileAttributes.Directory))
            {
                modifier.CreateProjectFolder(id, parentId, title);
            }
            else
            {
                modifier.CreateProjectFile(id, parentId, title).AddFile(documentInfo, _context.GetFileStorage());
            }
            modifier.Apply();

            AddChildren(file, id, repository);
        }

        /// <summary>
        /// Does nothing for a file. For a folder, GetFileSystemInfos returns both files and
        /// subfolders, and each goes back through AddSourceFile, which recurses to any depth.
        /// </summary>
        private void AddChildren(FileSystemInfo path, Guid parentId, IProjectionsRepository repository)
        {
            if (File.GetAttributes(path.FullName).HasFlag(FileAttributes.Directory))
            {
                var fileInfos = new DirectoryInfo(path.FullName).GetFileSystemInfos();

                foreach (var item in fileInfos)
                    AddSourceFile(repository, item, parentId);
            }
        }

        /// <summary>
        /// Every selected node needs Delete access, so a single node without it disables the
        /// command.
        /// </summary>
        protected virtual bool CanRemoveSourceFile()
        {
            return SelectedNodes != null && SelectedNodes.Length > 0 && SelectedNodes.All(x => x.AccessLevel.HasFlag(AccessLevel.Delete));
        }

        protected virtual bool CanAddSourceFile()
        {
            // Adding needs Edit access on this object, and the object must not be in the recycle
            // bin.
            return AccessLevel.HasFlag(AccessLevel.Edit) && !StorageItem.Source.IsInRecycleBin();
        }

        /// <summary>
        /// Requires exactly one selected node that is not Virtual, not removed, and has Freeze
        /// access.
        /// </summary>
        protected bool CanPublish()
        {
            if (SelectedNodes == null || SelectedNodes.Length != 1)
            {
                return false;
            }
            DocumentFileNodeViewModel documentFileNodeViewModel = SelectedNodes.Single();
            return !(documentFileNodeViewModel == null || documentFileNodeViewModel.FileState == ProjectFileState.Virtual) && !documentFileNodeViewModel.IsRemoved &&
                   documentFileNodeViewModel.AccessLevel.HasFlag(AccessLevel.Freeze);
        }

        /// <summary>
        /// Opening needs exactly one selected node, and it must be a project file or project
        /// folder.
        /// </summary>
        bool IOpenFileCommandContainerHost.CanOpenFile()
        {
            if (SelectedNodes?.Length != 1)
            {
                return false;
            }
            DocumentFileNodeViewModel nodeViewModel = SelectedNodes.First();
            return nodeViewModel.StorageItem.IsProjectFile() || nodeViewModel.StorageItem.IsProjectFolder();
        }

        Task<string> IOpenFileCommandContainerHost.GetFilePathAsync()
        {
            return GetFilePathAsync();
        }

        /// <summary>
        /// Uses the first selected node. The result is null when the selection is empty.
        /// </summary>
        protected virtual Task<string> GetFilePathAsync()
        {
            if (!SelectedNodes.Any())
            {
                return Task.FromResult((string)null);
            }
            DocumentFileNodeViewModel selected = SelectedNodes[0];
            return GetFilePathAsync(selected);
        }

        /// <summary>
        /// If the node is not mounted, mounts the whole document (not just the node), then asks the
        /// storage for the node's path.
        /// </summary>
        private Task<string> GetFilePathAsync(DocumentFileNodeViewModel selected)
        {
            if (!selected.IsMounted())
            {
                _viewModelContext.PilotStorage.Mount(StorageItem.Id, MountTarget.Document, new List<Guid>(), DateTime.MinValue);
            }
            return _viewModelContext.PilotStorage.PathExists(selected.Id);
        }

        string IOpenFileCommandContainerHost.GetFileExtension()
        {
            return GetFileExtension();
        }

        /// <summary>
        /// Taken from the title, for example "report.pdf" gives ".pdf", and a title without a dot
        /// gives an empty string. It is null when the title is empty or the selection is not
        /// exactly one node.
        /// </summary>
        private string GetFileExtension()
        {
            if (SelectedNodes.Length != 1)
            {
                return null;
            }
            string title = SelectedNodes[0].Title;
            if (string.IsNullOrEmpty(title))
            {
                return null;
            }
            return Path.GetExtension(title);
        }

        /// <summary>
        /// Every selected node must be processable by the document processor for its title and this
        /// item's type name. Its access, computed against the repository, must also include the
        /// requested flags.
        /// </summary>
        private bool CanUpdateFilesAttributes()
        {
            if (SelectedNodes == null || !SelectedNodes.Any())
            {
                return false;
            }
            
            return SelectedNodes.All(documentFileNodeViewModel => 
                _viewModelContext.DocumentProcessor.CanProcess(documentFileNodeViewModel.Title, _storageItem.Type.Name) 
                && documentFileNodeViewModel.StorageItem.CalcAccess(_context.GetRepository())
                    .HasFlag(AccessLevel.Edit | AccessLevel.View | AccessLevel.Edit));
        }

        /// <summary>
        /// Each node's path is resolved separately. The continuation has no scheduler, so UI work
        /// goes through OnUiThread. A file listed as open by the monitor is skipped with an info
        /// message. Otherwise the path is processed against this panel's storage item, not the
        /// node's.
        /// </summary>
        private void UpdateFilesAttributes()
        {
            foreach (var documentFileNodeViewModel in SelectedNodes)
            {
                GetFilePathAsync(documentFileNodeViewModel).ContinueWith(task =>
                {
                    var path = task.Result;
                    if (_viewModelContext.PilotStorage.OpenedFilesMonitor.GetOpenedFileNames().Contains(path))
                    {
                        _dialogService.OnUiThread(() =>
                        {
                            _dialogService.ShowInfo(
                                Resources.FailedToAutoFillFileFieldsTitle,
                                Resources.FailedToAutoFillFileFieldsMessage);
                        });
                        return;
                    }
                    _viewModelContext.DocumentProcessor.Process(path, _storageItem);
                });
            }
        }
        
        /// <summary>
        /// Only the auto-fill setting key matters here, and it re-evaluates whether the
        /// update-attributes command can run.
        /// </summary>
        public void Notify(string key, ISettingValue value)
        {
            if (key == DefaultSettingsFeatures.DocsAutoFillFeatureKey)
            {
                _updateFileAttributesCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// After this the dispatcher forwards no more state callbacks, and setting changes no
        /// longer reach Notify.
        /// </summary>
        public void Dispose()
        {
            _dispatcher.Dispose();
            _settingsProvider.Unsubscribe(DefaultSettingsFeatures.DocsAutoFillFeatureKey, this);
        }

        /// <summary>
        /// The notifications below find the direct child with the given storage id. If there is no
        /// match, the notification is ignored.
        /// </summary>
        public void FileAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            (Children.Cast<DocumentFileNodeViewModel>().FirstOrDefault(x => x.StorageItem.Id == id))?.FileAdded();
        }

        public void FileRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            (Children.Cast<DocumentFileNodeViewModel>().FirstOrDefault(x => x.StorageItem.Id == id))?.Removed(true);
        }

        public void FileEdited(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            (Children.Cast<DocumentFileNodeViewModel>().FirstOrDefault(x => x.StorageItem.Id == id))?.FileEdited(path);
        }

        /// <summary>
        /// Clears the removed mark on the matching node. Then every child whose visual parent has
        /// this navigation id refreshes its properties, so files inside a re-added folder update.
        /// </summary>
        public void DirectoryAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            (Children.Cast<DocumentFileNodeViewModel>().FirstOrDefault(x => x.StorageItem.Id == id))?.Removed(false);
            foreach (var item in _children.OfType<DocumentFileNodeViewModel>())
            {
                if (item.VisualParent.NavigationId.Equals(id))
                {
                    item.UpdateProperties();
                }
            }
        }

        public void DirectoryRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            (Children.Cast<DocumentFileNodeViewModel>().FirstOrDefault(x => x.StorageItem.Id == id))?.Removed(true);
        }

        /// <summary>
        /// File props are refreshed before the state. Both are skipped when no child matches.
        /// </summary>
        public virtual void FileStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            var document = (Children.Cast<DocumentFileNodeViewModel>().FirstOrDefault(x => x.StorageItem.Id == id));
            document?.UpdateFileProps(path);
            document?.UpdateState(path);
        }

        /// <summary>
        /// Same sequence as FileStateChanged, applied to a folder node.
        /// </summary>
        public virtual void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            var directory = (Children.Cast<DocumentFileNodeViewModel>().FirstOrDefault(x => x.StorageItem.Id == id));
            directory?.UpdateFileProps(path);
            directory?.UpdateState(path);
        }

        /// <summary>
        /// Equal only to a DocumentFilesViewModelBase with the same _modelId, which in practice
        /// means the same instance. GetHashCode uses the same id, so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            var model = obj as DocumentFilesViewModelBase;
            if (model is null)
            {
                return false;
            }
            return model._modelId == this._modelId;
        }

        public override int GetHashCode()
        {
            return _modelId.GetHashCode();
        }
    }
}
