/*
 * Lists one folder of a coordination model in a side-bar browser. InitializeAsync finds the root
 * folder of the folder type among the model's children, and ChangeDirectoryAsync fills Items with
 * its folders and items. It also subscribes to the folder and its children, so every later add,
 * remove, rename or move reaches OnObjectChanged on the dispatcher thread. Create commands only
 * record the new object's id; when the object arrives through that subscription, it is selected
 * and optionally opened for renaming. The clipboard is static, so copy or cut in one browser feeds
 * paste in any other. Subclasses must call InitCommands before any folder is opened, because
 * InvalidateCommands uses every command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls;
using Welletec.Prism.Commands;
using IDataObject = Welletec.Pilot.SDK.IDataObject;

namespace Welletec.Pilot.BimViewer.Viewer.BrowserControl
{
    /// <summary>
    /// Base of the side-bar browser lists (styles, search sets, viewpoints, collision journals): the
    /// coordination model's folder of one type, its folders and items, sorting, create, rename,
    /// delete, copy link, copy/cut/paste and sharing. Subclasses name the item and folder types and
    /// do the type's own create, delete, rename and navigation.
    /// </summary>
    public abstract class BrowserSideBarViewModel : PropertyChangedBase, IBrowserCommandSource, IBrowserTypeSource, IVersionsUpdater, IDisposable
    {
        // Copied or cut objects, shared by all browsers so an item can be pasted in another model's tab.
        private static List<IDataObject> _clipboardItems = new List<IDataObject>();
        /// <summary>
        /// Decides whether Paste moves the clipboard objects (true) or copies them (false).
        /// </summary>
        private static bool _clipboardIsCut;
        /// <summary>
        /// The coordination model the clipboard was filled in. CanPaste compares it with this
        /// browser's model unless SupportsCrossProjectCopy is true.
        /// </summary>
        private static Guid _clipboardCoordinationModelId;

        protected readonly IObjectsRepository _repository;
        protected readonly IDialogService _dialogService;
        protected readonly IObjectModifier _modifier;
        private readonly IUpdateDataService _updateDataService;
        protected readonly Uri _connectionString;
        protected readonly IFileProvider _fileProvider;
        /// <summary>
        /// Ids of model parts that are currently unloaded. OnModelPartUnloaded adds them and
        /// OnModelPartLoaded removes them.
        /// </summary>
        protected readonly HashSet<Guid> _unloadedParts = new HashSet<Guid>();
        /// <summary>
        /// _itemType and _folderType decide which children become rows. They are not set here, so
        /// while they are null no root is found and nothing is listed.
        /// </summary>
        protected IType _itemType;
        protected IType _folderType;
        /// <summary>
        /// The top folder of this browser. NavigateUp is disabled while the open folder is this
        /// one.
        /// </summary>
        protected IDataObject _rootDirectory;
        protected IDataObject _currentDirectory;
        protected Guid _coordinationModelId;
        protected DelegateCommand _openSelectedItemCommand;

        private readonly NewBrowserItemComparer _comparer = new NewBrowserItemComparer();
        /// <summary>
        /// Watches the open folder and its children. It is replaced on every directory change or
        /// change of folder content, and disposed in Dispose.
        /// </summary>
        private IDisposable _subscription;
        private IBrowserItem _selectedItem;
        private bool _isEditing;
        /// <summary>
        /// Holds the id of an object made by a create command that has not yet appeared, and
        /// whether to rename it when it does.
        /// </summary>
        private (Guid id, bool edit)? _pendingNewItem;
        private DelegateCommand _saveChangesCommand;
        private DelegateCommand _startEditingCommand;
        private DelegateCommand _navigateUpCommand;
        private DelegateCommand _createItemCommand;
        private DelegateCommand _createFolderCommand;
        private DelegateCommand _deleteCommand;
        private DelegateCommand _copyLinkCommand;
        private DelegateCommand _copyCommand;
        private DelegateCommand _cutCommand;
        private DelegateCommand _pasteCommand;
        private DelegateCommand _shareCommand;
        private DelegateCommand<string> _sortCommand;

        protected BrowserSideBarViewModel(IObjectsRepository repository, IDialogService dialogService, IObjectModifier modifier,
            IUpdateDataService updateDataService, Uri connectionString, string uniqName, string automationId, IFileProvider fileProvider)
        {
            _repository = repository;
            _dialogService = dialogService;
            _modifier = modifier;
            _updateDataService = updateDataService;
            _connectionString = connectionString;
            _fileProvider = fileProvider;
            AutomationId = automationId;
            // The view is built over Items. Sort sets its comparer and OnItemUpdated refreshes it.
            ItemsSource.Source = Items;
            // Registers for version and model part notifications; Dispose unsubscribes.
            updateDataService.Subscribe(this);
        }

        public string AutomationId { get; }

        public ObservableCollection<IToolbarItem> ToolbarItems { get; } = new ObservableCollection<IToolbarItem>();

        public ObservableCollection<IBrowserItem> Items { get; } = new ObservableCollection<IBrowserItem>();

        public CollectionViewSource ItemsSource { get; } = new CollectionViewSource();

        public IBrowserItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(nameof(SelectedItem));
                // IsNoDataItemSelected depends on the selected item, so it is raised with it.
                NotifyOfPropertyChange(nameof(IsNoDataItemSelected));
            }
        }

        /// <summary>
        /// The items the view marks selected, or the single SelectedItem when none is marked.
        /// </summary>
        public IEnumerable<IBrowserItem> SelectedItems
        {
            get
            {
                var selected = Items.Where(x => x.IsSelectedVM).ToList();
                // Items.Contains keeps out a SelectedItem whose row was removed. For example, no
                // marked rows and a still-listed SelectedItem gives a one-element result.
                if (selected.Count == 0 && _selectedItem != null && Items.Contains(_selectedItem))
                    selected.Add(_selectedItem);
                return selected;
            }
        }

        /// <summary>
        /// Also true with no selection, because a null item gives a null Source.
        /// </summary>
        public bool IsNoDataItemSelected => SelectedItem?.Source == null;

        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                _isEditing = value;
                NotifyOfPropertyChange(nameof(IsEditing));
            }
        }

        /// <summary>
        /// The selected item's edit fields while it is renamed or edited.
        /// </summary>
        public List<BrowserSettingItemBase> EditFields { get; private set; }

        public ICommand OpenSelectedItemCommand => _openSelectedItemCommand;
        public ICommand SaveChangesCommand => _saveChangesCommand;
        public ICommand StartEditingCommand => _startEditingCommand;
        public ICommand NavigateUpCommand => _navigateUpCommand;

        public abstract ImageSource CreateMenuIcon { get; }

        /// <summary>
        /// Whether items copied in another coordination model's tab may be pasted here.
        /// </summary>
        public virtual bool SupportsCrossProjectCopy => false;

        public virtual List<string> GetSortingProperties() => new List<string> { "Name" };

        public virtual HashSet<string> GetAttributesToIgnore() => new HashSet<string>();

        public string GetItemDefaultName() => _itemType?.Title;

        public string GetFolderDefaultName() => _folderType?.Title;

        #region Loading

        /// <summary>
        /// Finds the coordination model's folder of the folder type and shows it.
        /// </summary>
        public async Task InitializeAsync(IDataObject coordinationModel, CancellationToken ct)
        {
            _coordinationModelId = coordinationModel.Id;
            // All children of the model are fetched to find the root. With no folder type set, the
            // predicate is false for every child.
            var children = await _repository.GetObjectsAsync(coordinationModel.Children.ToArray(), _dialogService.Dispatcher, ct);
            _rootDirectory = children.FirstOrDefault(x => _folderType != null && x.Type.Id == _folderType.Id);
            // A model without a folder of this type leaves the open folder null, so paste, up and
            // the other folder-dependent commands stay disabled.
            if (_rootDirectory == null)
                return;
            // The hook runs after _rootDirectory is set and before the first listing.
            OnRootDirectoryInitialized();
            await ChangeDirectoryAsync(_rootDirectory, ct);
        }

        protected virtual void OnRootDirectoryInitialized()
        {
        }

        protected async Task ChangeDirectoryAsync(IDataObject directory, CancellationToken ct = default(CancellationToken))
        {
            // The previous folder's subscription is dropped first. Any callbacks already queued do
            // nothing, because RemoveItem finds no matching row.
            _subscription?.Dispose();
            _currentDirectory = directory;
            Items.Clear();
            SelectedItem = null;
            var children = await _repository.GetObjectsAsync(directory.Children.ToArray(), _dialogService.Dispatcher, ct);
            foreach (var child in children)
                AddItem(child);
            // Watching the folder reveals added and removed children; watching each child reveals
            // renames and moves. Callbacks are moved to the dispatcher because Items is bound to
            // the view.
            _subscription = _repository.SubscribeObjects(new[] { directory.Id }.Concat(directory.Children))
                .Subscribe(o => _dialogService.Dispatcher.BeginInvoke(() => OnObjectChanged(o)));
            NotifyOfPropertyChange(nameof(Items));
            // InvalidateCommands dereferences every command field, so InitCommands must have run
            // before this point.
            InvalidateCommands();
        }

        private IBrowserItem AddItem(IDataObject dataObject)
        {
            // Objects in the recycle bin are skipped. Objects of any other type give null and get
            // no row.
            if (dataObject.IsInRecycleBin)
                return null;
            IBrowserItem item = null;
            if (_folderType != null && dataObject.Type.Id == _folderType.Id)
                item = new BrowserFolderItem(dataObject, this);
            else if (_itemType != null && dataObject.Type.Id == _itemType.Id)
                item = CreateItem(dataObject);
            if (item != null)
                Items.Add(item);
            return item;
        }

        private async void OnObjectChanged(IDataObject dataObject)
        {
            if (_currentDirectory == null)
                return;
            // For a child, the row is dropped if the child moved elsewhere or was deleted;
            // otherwise the row is refreshed.
            if (dataObject.Id != _currentDirectory.Id)
            {
                if (dataObject.ParentId != _currentDirectory.Id || dataObject.IsInRecycleBin)
                    RemoveItem(dataObject);
                else
                    OnItemUpdated(dataObject);
                return;
            }

            // The folder itself changed: children were added or removed.
            _currentDirectory = dataObject;
            // Rows whose ids are no longer among the folder's children are removed. ToList copies
            // them first because RemoveItem changes Items.
            foreach (var removed in Items.Where(x => x.Id.HasValue && !dataObject.Children.Contains(x.Id.Value)).ToList())
                RemoveItem(removed.Source);
            // Picks the ids that have no row yet. For example, children {a, b, c} with rows for a
            // and b gives [c].
            var newIds = dataObject.Children.Where(id => Items.All(x => x.Id != id)).ToArray();
            if (newIds.Length == 0)
                return;
            var added = await _repository.GetObjectsAsync(newIds, _dialogService.Dispatcher);
            foreach (var child in added)
            {
                var item = AddItem(child);
                // The object made by this browser's create command is selected when it arrives,
                // and opened for renaming if the create asked for it.
                if (item != null && _pendingNewItem?.id == child.Id)
                {
                    var edit = _pendingNewItem.Value.edit;
                    _pendingNewItem = null;
                    SelectSingle(item);
                    if (edit)
                        StartEditing();
                }
            }
            // Resubscribes so the new children are watched too. The watched set is always the
            // folder plus its present children.
            _subscription?.Dispose();
            _subscription = _repository.SubscribeObjects(new[] { dataObject.Id }.Concat(dataObject.Children))
                .Subscribe(o => _dialogService.Dispatcher.BeginInvoke(() => OnObjectChanged(o)));
        }

        private void RemoveItem(IDataObject dataObject)
        {
            var item = Items.FirstOrDefault(x => x.Id == dataObject.Id);
            if (item == null)
                return;
            // Subclasses hear of the removal while the row is still listed.
            OnItemRemoved(dataObject);
            Items.Remove(item);
            if (SelectedItem == item)
                SelectedItem = null;
            InvalidateCommands();
        }

        public virtual void OnItemUpdated(IDataObject dataObject)
        {
            // The view is refreshed only when a name changed, so the sort order follows renames.
            if (UpdateChildItem(dataObject))
                ItemsSource.View?.Refresh();
        }

        public virtual void OnItemRemoved(IDataObject dataObject)
        {
        }

        /// <summary>
        /// Refreshes the listed item of the object; true when its shown name changed.
        /// </summary>
        public virtual bool UpdateChildItem(IDataObject dataObject)
        {
            var item = Items.FirstOrDefault(x => x.Id == dataObject.Id);
            // False when the object has no row.
            return item != null && item.Update(dataObject);
        }

        protected virtual IBrowserItem CreateItem(IDataObject source) => new BrowserItem(source, this);

        /// <summary>
        /// Opens the folder holding the object and selects it.
        /// </summary>
        public async Task NavigateToItem(Guid id)
        {
            var obj = await _repository.GetObjectAsync(id, _dialogService.Dispatcher);
            // The folder changes only when the object's parent is not the open folder. Nothing is
            // selected if the object gets no row there, for example when it is deleted or of
            // another type.
            if (_currentDirectory?.Id != obj.ParentId)
                await ChangeDirectoryAsync(await _repository.GetObjectAsync(obj.ParentId, _dialogService.Dispatcher));
            var item = Items.FirstOrDefault(x => x.Id == id);
            if (item != null)
                SelectSingle(item);
        }

        private void SelectSingle(IBrowserItem item)
        {
            // Only BrowserItem and BrowserFolderItem rows are unmarked here. Each unmark calls
            // back into OnSelectedItemChanged.
            foreach (var other in Items.Where(x => x != item && x.IsSelectedVM).ToList())
            {
                if (other is BrowserItem file)
                    file.IsSelectedVM = false;
                else if (other is BrowserFolderItem folder)
                    folder.IsSelectedVM = false;
            }
            SelectedItem = item;
            // With no row left marked, this only raises IsNoDataItemSelected, so the new
            // SelectedItem stays.
            OnSelectedItemChanged();
        }

        #endregion

        #region Selection and commands

        public virtual void OnSelectedItemChanged()
        {
            var selected = Items.Where(x => x.IsSelectedVM).ToList();
            // A marked row replaces SelectedItem only when the current one is not among the marked
            // rows. So clicking a new row picks it, while extra marks keep the existing choice.
            if (selected.Count > 0 && (_selectedItem == null || !selected.Contains(_selectedItem)))
                SelectedItem = selected[0];
            else
                NotifyOfPropertyChange(nameof(IsNoDataItemSelected));
        }

        public virtual void InvalidateCommands()
        {
            _openSelectedItemCommand.RaiseCanExecuteChanged();
            _saveChangesCommand.RaiseCanExecuteChanged();
            _startEditingCommand.RaiseCanExecuteChanged();
            _navigateUpCommand.RaiseCanExecuteChanged();
            _createItemCommand.RaiseCanExecuteChanged();
            _createFolderCommand.RaiseCanExecuteChanged();
            _deleteCommand.RaiseCanExecuteChanged();
            _copyLinkCommand.RaiseCanExecuteChanged();
            _copyCommand.RaiseCanExecuteChanged();
            _cutCommand.RaiseCanExecuteChanged();
            _pasteCommand.RaiseCanExecuteChanged();
            _shareCommand.RaiseCanExecuteChanged();
        }

        protected virtual void InitCommands()
        {
            // Each can-execute rule reads the selection or folder state; the buttons update only
            // when InvalidateCommands or RaiseCanExecuteChanged runs.
            _openSelectedItemCommand = new DelegateCommand(OpenSelectedItem, () => SelectedItem != null) { Caption = Resources.Open };
            _saveChangesCommand = new DelegateCommand(SaveChanges);
            _startEditingCommand = new DelegateCommand(StartEditing, CanEdit) { Caption = Resources.Edit, Icon = Welletec.Pilot.Theme.Icons.Instance.EditIcon };
            // Up is allowed only below the root folder.
            _navigateUpCommand = new DelegateCommand(NavigateUp, () => _currentDirectory != null && _rootDirectory != null && _currentDirectory.Id != _rootDirectory.Id)
            {
                Icon = Icons.Instance.UpFolderIcon
            };
            // Runs the subclass's creation and keeps the returned id and edit flag as the pending
            // item for OnObjectChanged.
            _createItemCommand = new DelegateCommand(() => OnNewItemCreated(CreateNewItemCore()), CanCreateItem) { Caption = Resources.Create, Icon = CreateMenuIcon };
            _createFolderCommand = new DelegateCommand(() => OnNewItemCreated(CreateNewFolderCore()), CanCreateItem) { Caption = Resources.FolderHeader, Icon = Icons.Instance.FolderIcon };
            _deleteCommand = new DelegateCommand(DeleteItem, CanDelete) { Caption = Resources.DeleteString, Icon = Icons.Instance.DeleteSelectedIcon };
            // Needs exactly one selected row with an id.
            _copyLinkCommand = new DelegateCommand(CopyLink, () => SelectedItems.Count() == 1 && SelectedItem?.Id != null) { Caption = Resources.CopyLinkCommandCaption };
            _copyCommand = new DelegateCommand(() => CopyToClipboard(false), () => SelectedItems.Any(x => x.Source != null)) { Caption = Resources.CopyCommandCaption, Icon = Icons.Instance.CopyIcon };
            // Cut uses the delete rule, because the objects leave their folder.
            _cutCommand = new DelegateCommand(() => CopyToClipboard(true), CanDelete) { Caption = Resources.CutCommadCaption };
            _pasteCommand = new DelegateCommand(Paste, CanPaste) { Caption = Resources.PasteCommandCaption };
            // Offered only when a selected object is personal and the selection may be deleted.
            _shareCommand = new DelegateCommand(Share, () => SelectedItems.Any(x => x.Source?.IsSecret == true) && CanDelete());
            _sortCommand = new DelegateCommand<string>(Sort);
        }

        private void OpenSelectedItem()
        {
            if (SelectedItem is BrowserFolderItem folder)
                _ = ChangeDirectoryAsync(folder.Source);
            else
                NavigateToSelectedItem(SelectedItem);
        }

        private async void NavigateUp()
        {
            // Loads the open folder's parent and lists it.
            await ChangeDirectoryAsync(await _repository.GetObjectAsync(_currentDirectory.ParentId, _dialogService.Dispatcher));
        }

        private void OnNewItemCreated((Guid id, bool edit) newItem)
        {
            _pendingNewItem = newItem;
        }

        protected void StartEditing()
        {
            // Both the command and a pending new item come here, and both respect CanEdit.
            if (SelectedItem == null || !CanEdit())
                return;
            // Edits go to these field objects; the item changes only when SaveChanges calls
            // SetFields.
            EditFields = SelectedItem.GetFileds();
            NotifyOfPropertyChange(nameof(EditFields));
            IsEditing = true;
        }

        /// <summary>
        /// Writes the edit fields back to the selected item; subclasses store the new name.
        /// </summary>
        protected virtual void SaveChanges()
        {
            if (EditFields != null)
                SelectedItem?.SetFields(EditFields);
            EditFields = null;
            NotifyOfPropertyChange(nameof(EditFields));
        }

        private void CopyLink()
        {
            // The command is enabled only for one row with an id, so Value is present.
            UriHelper.CopyObjectUriToClipboard(SelectedItem.Id.Value, _connectionString);
        }

        private void CopyToClipboard(bool isCut)
        {
            // Rows without a stored object are dropped. The new list replaces the clipboard for
            // every browser.
            _clipboardItems = SelectedItems.Where(x => x.Source != null).Select(x => x.Source).ToList();
            _clipboardIsCut = isCut;
            _clipboardCoordinationModelId = _coordinationModelId;
            // Only this browser's paste state is refreshed here; other browsers re-evaluate on
            // their next InvalidateCommands.
            _pasteCommand.RaiseCanExecuteChanged();
        }

        private bool CanPaste()
        {
            // Paste needs an open folder, create rights and at least one clipboard object of this
            // browser's item or folder type. The clipboard must also come from the same model,
            // unless cross-model copy is supported.
            return _currentDirectory != null && CanCreateItem()
                   && _clipboardItems.Any(x => x.Type.Id == _itemType?.Id || x.Type.Id == _folderType?.Id)
                   && (SupportsCrossProjectCopy || _clipboardCoordinationModelId == _coordinationModelId);
        }

        /// <summary>
        /// Moves cut objects into the open folder, or copies copied ones there with their
        /// attributes and, for folders, their content.
        /// </summary>
        private async void Paste()
        {
            // Objects of other types are skipped.
            var items = _clipboardItems.Where(x => x.Type.Id == _itemType?.Id || x.Type.Id == _folderType?.Id).ToList();
            if (_clipboardIsCut)
            {
                // The open folder is not moved into itself. The clipboard is emptied after a cut,
                // so the same objects cannot be moved again by a second paste.
                foreach (var item in items.Where(x => x.Id != _currentDirectory.Id))
                    _modifier.MoveById(item.Id, _currentDirectory.Id);
                _clipboardItems = new List<IDataObject>();
            }
            else
            {
                foreach (var item in items)
                    await CopyObjectAsync(item, _currentDirectory.Id);
            }
            // All moves or creations are applied together. Their rows arrive through the folder
            // subscription.
            _modifier.Apply();
        }

        private async Task CopyObjectAsync(IDataObject source, Guid parentId)
        {
            // Every copy gets a new id. Attributes are copied unchanged, so a copy keeps its
            // source's name.
            var id = Guid.NewGuid();
            var builder = _modifier.CreateById(id, parentId, source.Type);
            foreach (var attribute in source.Attributes)
                builder.SetAttributeAsObject(attribute.Key, attribute.Value);
            // Objects without children end the recursion.
            if (source.Children.Count == 0)
                return;
            var children = await _repository.GetObjectsAsync(source.Children.ToArray(), _dialogService.Dispatcher);
            // Deleted children are not copied. For example, a folder holding two items, one of
            // them in the recycle bin, gives a new folder with one item.
            foreach (var child in children.Where(x => !x.IsInRecycleBin))
                await CopyObjectAsync(child, id);
        }

        /// <summary>
        /// Makes the selected personal items visible to everyone who may see their folder.
        /// </summary>
        private void Share()
        {
            // Only personal objects are edited, and all changes go out in one Apply.
            foreach (var item in SelectedItems.Where(x => x.Source?.IsSecret == true))
                _modifier.Edit(item.Source).MakePublic();
            _modifier.Apply();
        }

        private void Sort(string propertyName)
        {
            // Repeating the ascending property flips the order to descending; anything else,
            // including a new property, sorts ascending. For example, Name, Name, Name gives
            // ascending, descending, ascending.
            var direction = _comparer.SortState?.PropertyName == propertyName && _comparer.SortState.SortDirection == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
            _comparer.SortState = new SortStateS { PropertyName = propertyName, SortDirection = direction };
            // Assigning CustomSort makes the view re-sort. Without a ListCollectionView, nothing
            // is sorted.
            if (ItemsSource.View is ListCollectionView view)
                view.CustomSort = _comparer;
        }

        /// <summary>
        /// Returns the new object's id and whether to open it for renaming once it appears.
        /// </summary>
        protected abstract (Guid, bool) CreateNewItemCore();

        protected abstract (Guid, bool) CreateNewFolderCore();

        protected abstract bool CanCreateItem();

        protected abstract void DeleteItem();

        protected abstract bool CanDelete();

        protected abstract bool CanEdit();

        protected abstract void NavigateToSelectedItem(IBrowserItem item);

        #endregion

        #region Toolbar and menu

        /// <summary>
        /// The toolbar and menu builders hand the current command objects to their entries, so they
        /// need InitCommands to have run first.
        /// </summary>
        protected void InitSortToolbar(ref IToolbarBuilder builder)
        {
            var sortButton = builder.AddMenuItem("tbiSort");
            sortButton.WithHeader(Resources.SortingMenuHeader).WithShowCaption(false);
            sortButton.SubmenuRequested += (s, a) =>
            {
                // The submenu is built each time it opens. Each entry passes its property name to
                // Sort.
                foreach (var property in GetSortingProperties())
                    a.Builder.AddButtonItem("tbiSortBy" + property).WithHeader(property).WithCommand(_sortCommand).WithCommandParameter(property);
            };
        }

        protected void InitCreateToolbar(ref IToolbarBuilder builder)
        {
            builder.AddButtonItem("tbiNavigateUp").WithCommand(_navigateUpCommand).WithShowCaption(false);
            builder.AddButtonItem("tbiCreateItem").WithCommand(_createItemCommand).WithShowCaption(false);
            builder.AddButtonItem("tbiCreateFolder").WithCommand(_createFolderCommand).WithShowCaption(false);
        }

        protected void InitCopyLinkToolbar(ref IToolbarBuilder builder)
        {
            builder.AddButtonItem("tbiCopyLink").WithCommand(_copyLinkCommand).WithShowCaption(false);
        }

        protected void InitCopyPastToolbar(ref IToolbarBuilder builder)
        {
            builder.AddButtonItem("tbiCopy").WithCommand(_copyCommand).WithShowCaption(false);
            builder.AddButtonItem("tbiCut").WithCommand(_cutCommand).WithShowCaption(false);
            builder.AddButtonItem("tbiPaste").WithCommand(_pasteCommand).WithShowCaption(false);
        }

        protected void InitSharingToolbar(ref IToolbarBuilder builder)
        {
            builder.AddButtonItem("tbiShare").WithCommand(_shareCommand).WithShowCaption(false);
        }

        protected void InitDeleteToolbar(ref IToolbarBuilder builder)
        {
            builder.AddButtonItem("tbiDelete").WithCommand(_deleteCommand).WithShowCaption(false);
        }

        public virtual void InitContextMenu(IContextMenuBuilder contextMenu)
        {
            contextMenu.AddItem("miOpen").WithCommand(_openSelectedItemCommand);
            contextMenu.AddItem("miRename").WithCommand(_startEditingCommand);
            contextMenu.AddItem("miCopyLink").WithCommand(_copyLinkCommand);
            contextMenu.AddSeparator();
            contextMenu.AddItem("miCopy").WithCommand(_copyCommand);
            contextMenu.AddItem("miCut").WithCommand(_cutCommand);
            contextMenu.AddItem("miPaste").WithCommand(_pasteCommand);
            contextMenu.AddSeparator();
            contextMenu.AddItem("miShare").WithCommand(_shareCommand);
            contextMenu.AddItem("miDelete").WithCommand(_deleteCommand);
        }

        #endregion

        #region IVersionsUpdater

        /// <summary>
        /// The base list does no version work.
        /// </summary>
        public virtual void InvalidateVersions(IReadOnlyList<FileVersion> versions, bool refresh = true, List<Guid> modelPartContext = null)
        {
        }

        public void UnloadVersions(IReadOnlyList<FileVersion> versions)
        {
        }

        public void VersionsLoaded()
        {
        }

        public void OnModelPartChanged(IModelPartInfo modelPartInfo)
        {
        }

        public void OnModelPartLoaded(IModelPartInfo modelPartInfo, List<Guid> remarks)
        {
            // Removing an id that is not in the set does nothing.
            _unloadedParts.Remove(modelPartInfo.Id);
        }

        public virtual void OnModelPartUnloaded(IModelPartInfo modelPartInfo, List<Guid> remarks)
        {
            _unloadedParts.Add(modelPartInfo.Id);
        }

        #endregion

        public virtual void Dispose()
        {
            // The static clipboard is left as it is for other browsers.
            _subscription?.Dispose();
            _updateDataService.Unsubscribe(this);
        }
    }
}
