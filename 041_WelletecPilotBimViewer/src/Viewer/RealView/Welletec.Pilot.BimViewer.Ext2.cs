/*
 * Backs a sidebar tab that browses a storage folder linked to a coordination model and shows the
 * JPEG photos in it as objects in the 3D render view. Initialize stores the model and subscribes
 * to its updates, then loads its model parts to pick the origin GeoData, then opens the folder
 * named by the root folder attribute. ChangeDirectory resets per-directory state, and AddChildren
 * fetches the children and turns them into folder and photo items; photos load one at a time, and
 * each OnPhotoItemUpdated call starts the next queued photo. Photo ids and render-view object ids
 * are kept in two mirrored dictionaries, rebuilt whenever the origin GeoData or the show-on-scene
 * toggle changes. Selection flows both ways between list and scene, and _isPhotoSelectedFromScene
 * stops a scene pick from being echoed back as a camera move.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Tools.FileAssociation;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Prism.Commands;
using Welletec.Pilot.SDK;
using IDataObject = Welletec.Pilot.SDK.IDataObject;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.IO;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.BimViewer.Viewer.RealView.Browser;
using System.Reactive.Linq;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.SDK.Automation;
using DataState = Welletec.Pilot.ProjectionsRepository.DataState;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;

namespace Welletec.Pilot.BimViewer.Viewer.RealView;

/// <summary>
/// Main view model for real view browser tab
/// </summary>
public class RealViewBrowserViewModel : PropertyChangedBase,
    IRealViewSceneObjectsListener, IRealViewBrowserCommandSource, ICompactTabItem, ISidebarTab
{
    /// <summary>
    /// Repository type names resolved once in the constructor; AddChild compares each child's type
    /// id against the resolved types to decide whether it becomes a folder item, a photo candidate,
    /// or is dropped.
    /// </summary>
    private const string FILE_TYPE_NAME = "File";
    private const string FOLDER_TYPE_NAME = "Project_folder";
    /// <summary>
    /// Attribute keys stored on the coordination model: the root folder id links the browsed
    /// storage folder, and its mere presence drives HasLinkedRootFolder and tab visibility; the geo
    /// data source id names the model part whose GeoData positions photos. Both are written and
    /// removed through _modifier.
    /// </summary>
    private const string ROOT_FOLDER_ID_ATTRIBUTE_NAME = "realViewRootFolderId";
    private const string GEO_DATA_SOURCE_ID_ATTRIBUTE_NAME = "realViewGeoDataSourceId";
    /// <summary>
    /// Used only to ask the system which applications can open photos; AddChild itself accepts
    /// names ending in either jpg or jpeg.
    /// </summary>
    private const string PHOTO_FILE_EXTENSION = ".jpg";

    // collection view data sources
    public CollectionViewSource RealViewSource { get; } = new CollectionViewSource();

    /// <summary>
    /// Filled by InitToolbar; InvalidateToolbar inserts or removes the open button here and then
    /// re-adds every item so bound controls pick up the change.
    /// </summary>
    public ObservableCollection<IToolbarItem> ToolbarItems { get; } = new ObservableCollection<IToolbarItem>();

    /// <summary>
    /// Directories visited before the current one. NavigateToDirectory pushes and
    /// NavigateToParentDirectory pops, and a non-empty stack is what makes ChangeDirectory add the
    /// BrowserRootItem entry for going up.
    /// </summary>
    private readonly Stack<IDataObject> _paths = new Stack<IDataObject>();
    /// <summary>
    /// Model parts of the coordination model keyed by id, plus the GeoData parsed from those that
    /// carry a geoData attribute; UpdateGeoDataSource rebuilds both and ModelPartUpdated keeps them
    /// current.
    /// </summary>
    private readonly Dictionary<Guid, IDataObject> _modelParts = new Dictionary<Guid, IDataObject>();
    private readonly Dictionary<Guid, GeoData> _geoData = new Dictionary<Guid, GeoData>();
    /// <summary>
    /// Ids requested by AddChildren but not yet turned into items. AddChild ignores objects missing
    /// from this set, and an empty set is one of the three conditions CheckIsLoaded needs before it
    /// clears IsLoading.
    /// </summary>
    private readonly HashSet<Guid> _childrenIdsToBeLoaded = new HashSet<Guid>();
    /// <summary>
    /// Photos waiting to load. Only _currentlyLoadingPhoto loads at any moment, and
    /// OnPhotoItemUpdated dequeues the next photo when the current one reports back.
    /// </summary>
    private readonly Queue<BrowserPhotoItem> _photoLoadingQueue = new Queue<BrowserPhotoItem>();
    /// <summary>
    /// Items of the current directory keyed by source object id, used to skip duplicates and to
    /// route update events; _realViewItems holds the same items plus the optional root entry for
    /// display.
    /// </summary>
    private readonly Dictionary<Guid, IBrowserItem> _items = new Dictionary<Guid, IBrowserItem>();
    /// <summary>
    /// Mirrored maps between photo ids and the scene object ids returned by the render view.
    /// AddSceneObject and DeleteSceneObject change both together, and OnSceneObjectSelected uses
    /// the reverse map to find the photo that was picked in the scene.
    /// </summary>
    private readonly Dictionary<Guid, uint> _photoIdToSceneObjectId = new Dictionary<Guid, uint>();
    private readonly Dictionary<uint, IBrowserItem> _sceneObjectIdToPhoto = new Dictionary<uint, IBrowserItem>();
    /// <summary>
    /// Live repository subscriptions kept so they can be disposed: model part subscriptions last as
    /// long as the coordination model, and item subscriptions as long as the current directory (the
    /// directory itself plus every child item).
    /// </summary>
    private readonly Dictionary<Guid, IDisposable> _modelPartsSubscriptions = new Dictionary<Guid, IDisposable>();
    private readonly Dictionary<Guid, IDisposable> _itemsSubscriptions = new Dictionary<Guid, IDisposable>();
    private readonly ObservableCollection<IBrowserItem> _realViewItems = new ObservableCollection<IBrowserItem>();

    private IDataObject _coordinationModel;
    private IDataObject _project;
    /// <summary>
    /// The linked root folder. It is null until a folder has been opened, and
    /// CoordinationModelUpdated uses that to tell a first link from a changed one.
    /// </summary>
    private IDataObject _rootDirectory;
    private IDataObject _currentDirectory;
    /// <summary>
    /// The single photo whose Load is running; null means the loader is idle, so the next new photo
    /// in AddChild starts at once instead of being queued.
    /// </summary>
    private BrowserPhotoItem _currentlyLoadingPhoto;
    /// <summary>
    /// Set by OnSceneObjectSelected just before it assigns SelectedItem, so the setter neither
    /// moves the camera nor reselects the scene object; the setter then resets the flag.
    /// </summary>
    private bool _isPhotoSelectedFromScene;

    private IDisposable _coordinationModelSubscription;

    /// <summary>
    /// Installed as the collection view's CustomSort; SetSortState replaces its SortDescription and
    /// refreshes the view so the new order applies.
    /// </summary>
    private readonly BrowserItemComparer _browserItemComparer;

    /// <summary>
    /// Sidebar tab identity; Id reuses the automation id, and the counter is always empty and never
    /// highlighted.
    /// </summary>
    public string Id => AutomationId;
    public ImageSource Icon => Icons.Instance.RealViewIcon;
    public string Title => Resources.RealView;
    public string AutomationId => SidebarTabIds.BimCameraTab;
    public string CounterText => string.Empty;
    public bool IsCounterHighlighted => false;

    public override string ToString() => Title;

    // toolbar commands
    ToolbarButtonItem _openToolbarButton;
    ToolbarMenuButtonItem _sortToolbarButton;
    ToolbarMenuButtonItem _openSelectedPhotoWithAppToolbarButton;
    ToolbarMenuButtonItem _geoDataSourceMenuButton;

    /// <summary>
    /// Receives the SortDescription built by the sort submenu; a null parameter is ignored by
    /// SetSortState.
    /// </summary>
    DelegateCommand<SortDescription?> _sortCommand;

    // context commands
    private readonly IType _fileType;
    private readonly IType _folderType;
    private readonly IType _modelPartType;

    DelegateCommand _openSelectedItemCommand;
    DelegateCommand _showSelectedItemOnDiskCommand;
    DelegateCommand<string> _openSelectedPhotoWithAppCommand;
    DelegateCommand _openSelectedPhotoWithOtherAppCommand;
    DelegateCommand _setCameraPositionForSelectedPhotoCommand;
    DelegateCommand _linkRootFolderCommand;
    DelegateCommand _changeRootFolderCommand;
    DelegateCommand _unlinkRootFolderCommand;
    DelegateCommand<IDataObject> _setGeoDataSourceCommand;

    ToggleDelegateCommand _toggleObjectsOnSceneVisibilityCommand;
    ToggleDelegateCommand _toggleUsePhotoFieldOfViewCommand;

    public ICommand OpenSelectedItemCommand => _openSelectedItemCommand;
    public ICommand ShowSelectedItemOnDiskCommand => _showSelectedItemOnDiskCommand;
    public ICommand OpenSelectedPhotoWithAppCommand => _openSelectedPhotoWithAppCommand;
    public ICommand OpenSelectedPhotoWithOtherAppCommand => _openSelectedPhotoWithOtherAppCommand;
    public ICommand SetCameraPositionForSelectedPhotoCommand => _setCameraPositionForSelectedPhotoCommand;
    public ICommand LinkRootFolderCommand => _linkRootFolderCommand;
    public ICommand ChangeRootFolderCommand => _changeRootFolderCommand;
    public ICommand UnlinkRootFolderCommand => _unlinkRootFolderCommand;

    /// <summary>
    /// Queried again on every read, and the open-with submenu reads it each time the menu is built.
    /// </summary>
    public IEnumerable<ApplicationInfo> SupportedApplications => FileAssociationProvider.GetApplicationsForExtension(PHOTO_FILE_EXTENSION);

    private readonly IObjectsRepository _repository;
    private readonly IObjectModifier _modifier;
    private readonly IContextThreadDispatcher _dispatcher;
    private readonly IDialogService _dialogService;
    private readonly IPhotoLoader _photoLoader;
    private readonly ITabViewModel _tabViewModel;
    private readonly RenderViewerViewModel _renderViewerViewModel;
    /// <summary>
    /// Shared listener instance. GetSelectedPhotoPath registers callbacks on it for photos that
    /// have no storage path yet, and Clear invalidates it.
    /// </summary>
    private readonly RealViewStorageListener _storageListener;

    private IDataObject _geoDataSource;
    private GeoData _originGeoData;

    private bool _isLoading;
    private bool _isVisible;
    private bool _isSelected;

    private IBrowserItem _selectedItem;

    /// <summary>
    /// Setting the source always re-parses its geoData attribute into OriginGeoData, so a null
    /// source, or one without that attribute, leaves the origin null.
    /// </summary>
    private IDataObject GeoDataSource
    {
        get => _geoDataSource;
        set
        {
            _geoDataSource = value;
            OriginGeoData = GetGeoDataFromModelPart(GeoDataSource);
        }
    }

    /// <summary>
    /// A new origin moves every photo, so the setter refreshes the camera command's CanExecute and
    /// rebuilds the scene objects when they are shown.
    /// </summary>
    private GeoData OriginGeoData
    {
        get => _originGeoData;
        set
        {
            if (_originGeoData == value) return;
            _originGeoData = value;
            _setCameraPositionForSelectedPhotoCommand.RaiseCanExecuteChanged();
            RepositionSceneObjects();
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

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            NotifyOfPropertyChange(nameof(IsVisible));
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value) return;
            _isSelected = value;
            NotifyOfPropertyChange(nameof(IsSelected));
        }
    }

    /// <summary>
    /// Besides notifying, the setter refreshes every command and toolbar state that depends on the
    /// selection, because all the CanExecute predicates read SelectedItem.
    /// </summary>
    public IBrowserItem SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (_selectedItem == value) return;
            _selectedItem = value;
            NotifyOfPropertyChange(nameof(SelectedItem));
            _openSelectedItemCommand.RaiseCanExecuteChanged();
            _showSelectedItemOnDiskCommand.RaiseCanExecuteChanged();
            _setCameraPositionForSelectedPhotoCommand.RaiseCanExecuteChanged();
            // The open-with menu button is not bound to a command, so its enabled state has to be
            // pushed here by hand.
            _openSelectedPhotoWithAppToolbarButton.WithIsEnabled(CanOpenPhoto());
            InvalidateToolbar();
            // A photo chosen in the list moves the camera to it and highlights its scene object. A
            // photo chosen from the scene is already highlighted there, so only the flag is
            // cleared.
            if (_selectedItem is BrowserPhotoItem photo)
            {
                if (!_isPhotoSelectedFromScene)
                {
                    SetCameraPositionForSelectedPhoto();
                    SelectSceneObject(photo);
                }
                else
                {
                    _isPhotoSelectedFromScene = false;
                }
            }
        }
    }

    /// <summary>
    /// Only the presence of the attribute counts, not whether the folder still exists; with no
    /// coordination model the result is false.
    /// </summary>
    public bool HasLinkedRootFolder => _coordinationModel?.Attributes.ContainsKey(ROOT_FOLDER_ID_ATTRIBUTE_NAME) ?? false;

    /// <summary>
    /// Both toggle properties write straight through to the commands' IsChecked and skip the write
    /// when the value is unchanged.
    /// </summary>
    public bool IsUsePhotoFieldOfViewToggleEnabled
    {
        get => _toggleUsePhotoFieldOfViewCommand.IsChecked;
        set
        {
            if (_toggleUsePhotoFieldOfViewCommand.IsChecked == value)
                return;
            _toggleUsePhotoFieldOfViewCommand.IsChecked = value;
        }
    }

    public bool IsObjectsOnSceneVisibilityToggleEnabled
    {
        get => _toggleObjectsOnSceneVisibilityCommand.IsChecked;
        set
        {
            if (_toggleObjectsOnSceneVisibilityCommand.IsChecked == value)
                return;
            _toggleObjectsOnSceneVisibilityCommand.IsChecked = value;
        }
    }

    /// <summary>
    /// Registers itself as the render view's scene object listener and resolves the repository
    /// types used to classify children. It also points the collection view at the item list before
    /// building commands and toolbar.
    /// </summary>
    public RealViewBrowserViewModel(
        IObjectsRepository repository,
        IObjectModifier modifier,
        IContextThreadDispatcher dispatcher,
        IFileProvider fileProvider,
        IDialogService dialogService,
        ITabViewModel tabViewModel,
        RenderViewerViewModel renderViewerViewModel)
    {
        _repository = repository;
        _modifier = modifier;
        _dispatcher = dispatcher;
        _dialogService = dialogService;
        _tabViewModel = tabViewModel;
        _renderViewerViewModel = renderViewerViewModel;
        _renderViewerViewModel.RealViewSceneObjectsListener = this;

        _storageListener = RealViewStorageListener.Instance;

        _fileType = _repository.GetType(FILE_TYPE_NAME);
        _folderType = _repository.GetType(FOLDER_TYPE_NAME);
        _modelPartType = _repository.GetType("bim_modelPart");

        _photoLoader = new PhotoLoader(fileProvider, _dispatcher);

        _browserItemComparer = new BrowserItemComparer();
        // Every view refresh re-sorts through the comparer: root entry first, folders before
        // photos, then by the chosen property.
        RealViewSource.Source = _realViewItems;
        ((ListCollectionView)RealViewSource.View).CustomSort = _browserItemComparer;
        // Order matters here. InitToolbar binds the command fields created by InitCommands, and
        // InvalidateToolbar needs _openToolbarButton and _openSelectedPhotoWithAppToolbarButton,
        // which InitToolbar creates.
        InitCommands();
        InitToolbar();
        InvalidateToolbar();

    }

    /// <summary>
    /// async void, so control returns to the caller at the first await, after visibility is set;
    /// the project and the root folder are fetched on resume. Clear runs first so state from a
    /// previous coordination model does not carry over.
    /// </summary>
    public async void Initialize(IDataObject coordinationModel)
    {
        _coordinationModel = coordinationModel;
        Clear();
        SubscribeForCoordinationModelUpdates(_coordinationModel.Id);
        // Passing true keeps the geo data menu disabled until the model parts have been loaded.
        UpdateGeoDataSource(true);
        IsVisible = HasLinkedRootFolder;
        // If the tab was selected but the new model has no linked folder, selection moves to the
        // default right panel tab.
        if (!IsVisible && IsSelected)
        {
            UnselectTabWithDefaultTabSelection();
        }
        // The coordination model's parent object. LinkRootFolder needs it to validate the chosen
        // folder, and GetSelectedPhotoPath needs it for mounting.
        _project = await _repository.GetObjectAsync(_coordinationModel.ParentId, _dispatcher);
        SetLinkedRootFolder();
    }

    /// <summary>
    /// Called by the render view when a scene object is picked. A known object id selects its photo
    /// with the flag set, so the camera is not moved back. Otherwise a supplied photoId goes
    /// through the normal setter, which positions the camera and selects the scene object.
    /// setCamera forces one more camera move afterwards.
    /// </summary>
    public void OnSceneObjectSelected(uint objectId, Guid? photoId, bool setCamera)
    {
        if (_sceneObjectIdToPhoto.TryGetValue(objectId, out var photo))
        {
            if (SelectedItem != photo)
            {
                _isPhotoSelectedFromScene = true;
                SelectedItem = photo;
            }
        }
        else if(photoId.HasValue)
        {
            SelectedItem = _items[photoId.Value];
        }

        if (setCamera)
        {
            SetCameraPositionForSelectedPhoto();
        }
    }

    /// <summary>
    /// Selection is cleared only while scene objects are shown and a photo is selected, so
    /// deselecting in the scene never drops a folder selection.
    /// </summary>
    public void OnSceneObjectUnselected()
    {
        if (!_toggleObjectsOnSceneVisibilityCommand.IsChecked || !(SelectedItem is BrowserPhotoItem))
            return;
        SelectedItem = null;
    }

    /// <summary>
    /// Called back by a photo item; items from a directory that has since been left are ignored.
    /// The scene object is rebuilt because the photo's position may now be known. The loading chain
    /// then advances: the next queued photo starts, or, with the queue empty, CheckIsLoaded may
    /// clear IsLoading.
    /// </summary>
    public void OnPhotoItemUpdated(BrowserPhotoItem photo)
    {
        if (!_items.ContainsKey(photo.Source.Id))
            return;

        if (SelectedItem == photo)
        {
            _setCameraPositionForSelectedPhotoCommand.RaiseCanExecuteChanged();
        }

        AddOrUpdateSceneObject(photo);

        // Only the photo currently loading advances the queue; the chain relies on that photo
        // reporting here.
        if (_currentlyLoadingPhoto == photo)
        {
            if (_photoLoadingQueue.Any())
            {
                var nextPhoto = _photoLoadingQueue.Dequeue();
                _currentlyLoadingPhoto = nextPhoto;
                nextPhoto.Load();
            }
            else
            {
                _currentlyLoadingPhoto = null;
                CheckIsLoaded();
            }
        }
    }

    /// <summary>
    /// Built on demand, so it always matches the current link state: change and unlink when a
    /// folder is linked, otherwise only link.
    /// </summary>
    public void InflateSubmenu(IToolbarBuilder toolbarBuilder)
    {
        if (HasLinkedRootFolder)
        {
            toolbarBuilder.AddButtonItem(ViewerToolbarItemIds.BimCameraChangeRootFolder).WithCommand(ChangeRootFolderCommand);
            toolbarBuilder.AddSeparator();
            toolbarBuilder.AddButtonItem(ViewerToolbarItemIds.BimCameraUnlinkRootFolder).WithCommand(UnlinkRootFolderCommand);
        }
        else
        {
            toolbarBuilder.AddButtonItem(ViewerToolbarItemIds.BimCameraLinkRootFolder).WithCommand(LinkRootFolderCommand);
        }
    }

    /// <summary>
    /// Does nothing on an empty stack. Popping without pushing means going up never grows the
    /// history.
    /// </summary>
    private void NavigateToParentDirectory()
    {
        if (!_paths.Any()) return;

        var path = _paths.Pop();
        ChangeDirectory(path);
    }

    private void NavigateToSelectedDirectory()
    {
        if (!(SelectedItem is BrowserFolderItem folderItem)) return;

        NavigateToDirectory(folderItem.Source);
    }

    /// <summary>
    /// Reopening the current directory is ignored so the stack gains no duplicate. The current
    /// directory is pushed before switching, so ChangeDirectory sees a non-empty stack and adds the
    /// up entry.
    /// </summary>
    private void NavigateToDirectory(IDataObject parent)
    {
        if (_currentDirectory?.Id == parent.Id) return;
        
        _paths.Push(_currentDirectory);
        ChangeDirectory(parent);
    }

    /// <summary>
    /// Dispatches by item kind: the root entry goes up one level, a folder is opened, and a photo
    /// opens in the default application.
    /// </summary>
    private void OpenSelectedItem()
    {
        switch (SelectedItem)
        {
            case BrowserRootItem _:
                NavigateToParentDirectory();
                break;
            case BrowserFolderItem _:
                NavigateToSelectedDirectory();
                break;
            case BrowserPhotoItem _:
                OpenSelectedPhotoWithDefaultApp();
                break;
        }
    }

    /// <summary>
    /// Turns the photo's position relative to OriginGeoData into a camera pose. Nothing happens
    /// when no photo is selected or GetPhotoPosition gives no position.
    /// </summary>
    private void SetCameraPositionForSelectedPhoto()
    {
        if (!(SelectedItem is BrowserPhotoItem photoItem)) return;

        var photoPosition = photoItem.GetPhotoPosition(OriginGeoData);
        if (photoPosition == null) return;

        // The photo's own vertical view angle is used only when the toggle is on and the metadata
        // gives a positive value. Otherwise the fixed 0.78 is used, the same value
        // RestoreCameraDefaultFieldOfView writes back.
        var cameraAngle = _toggleUsePhotoFieldOfViewCommand.IsChecked && photoItem.PhotoMetadata.VerticalViewAngle > 0
            ? (float)photoItem.PhotoMetadata.VerticalViewAngle
            : 0.78f;

        // Look direction as a unit vector from yaw and pitch in radians. Yaw turns from the Y axis
        // toward X, and pitch lifts toward Z. For example, yaw 0 and pitch 0 give (0, 1, 0), while
        // yaw π/2 and pitch 0 give (1, 0, 0).
        var cameraEyeX = (float)(Math.Sin(photoPosition.Yaw) * Math.Cos(photoPosition.Pitch));
        var cameraEyeY = (float)(Math.Cos(photoPosition.Yaw) * Math.Cos(photoPosition.Pitch));
        var cameraEyeZ = (float)Math.Sin(photoPosition.Pitch);

        var cameraPosition = new BimUtils.CameraPosition
        {
            X = photoPosition.X,
            Y = photoPosition.Y,
            Z = photoPosition.Z,
            EyeX = cameraEyeX,
            EyeY = cameraEyeY,
            EyeZ = cameraEyeZ,
            Angle = cameraAngle
        };
        _renderViewerViewModel.SetCameraPosition(cameraPosition);
    }

    /// <summary>
    /// Waits for the path, which may first require mounting the project; if no path comes back,
    /// nothing is opened.
    /// </summary>
    private async void OpenSelectedPhotoWithDefaultApp()
    {
        var pathToSelectedPhoto = await GetSelectedPhotoPath();
        if (pathToSelectedPhoto == null) return;

        Process.Start(pathToSelectedPhoto);
    }

    /// <summary>
    /// application is the executable path passed as the submenu item's command parameter. The photo
    /// path is quoted so spaces stay one argument, and the photo's folder becomes the working
    /// directory.
    /// </summary>
    private async void OpenSelectedPhotoWithApp(string application)
    {
        var pathToSelectedPhoto = await GetSelectedPhotoPath();
        if (pathToSelectedPhoto == null) return;

        Process.Start(new ProcessStartInfo
        {
            FileName = application,
            Arguments = $"\"{pathToSelectedPhoto}\"",
            UseShellExecute = false,
            WorkingDirectory = Path.GetDirectoryName(pathToSelectedPhoto) ?? string.Empty,
            Verb = "OPEN"
        });
    }

    /// <summary>
    /// Shows the Windows "Open with" chooser for the photo through the OpenAs_RunDLL entry point of
    /// shell32.
    /// </summary>
    private async void OpenSelectedPhotoWithOtherApp()
    {
        var pathToSelectedPhoto = await GetSelectedPhotoPath();
        if (pathToSelectedPhoto == null) return;

        Process.Start("rundll32.exe", $"shell32.dll,OpenAs_RunDLL {pathToSelectedPhoto}");
    }

    /// <summary>
    /// Link and change both run LinkRootFolder and differ only in caption. The geo data source
    /// command receives the model part chosen in the submenu as its parameter.
    /// </summary>
    private void InitCommands()
    {
        _sortCommand = new DelegateCommand<SortDescription?>(SetSortState);
        _openSelectedItemCommand = new DelegateCommand(
            OpenSelectedItem,
            CanOpenSelectedItem)
        {
            Caption = Resources.Open
        };
        _showSelectedItemOnDiskCommand = new DelegateCommand(
            ShowSelectedItemOnDisk,
            CanShowSelectedItemOnDisk)
        {
            Caption = Resources.RealViewShowItemOnStorage,
            Icon = Icons.Instance.OpenSourceFileLocationIcon
        };
        // The predicate ignores its parameter, so any listed application is allowed whenever a
        // photo is selected.
        _openSelectedPhotoWithAppCommand = new DelegateCommand<string>(
            OpenSelectedPhotoWithApp,
            x => CanOpenPhoto());
        _openSelectedPhotoWithOtherAppCommand = new DelegateCommand(
            OpenSelectedPhotoWithOtherApp,
            CanOpenPhoto)
        {
            Caption = Resources.ChooseProgram
        };
        _setCameraPositionForSelectedPhotoCommand = new DelegateCommand(SetCameraPositionForSelectedPhoto, CanSetCameraPositionForSelectedPhoto)
        {
            Caption = Resources.SetCameraPositionForPhoto,
            Icon = Icons.Instance.CameraPositionIcon
        };
        _linkRootFolderCommand = new DelegateCommand(LinkRootFolder) { Caption = Resources.RealViewLinkRootFolder, Icon = Theme.Icons.Instance.AttachFolderIcon };
        _changeRootFolderCommand = new DelegateCommand(LinkRootFolder) {Caption = Resources.RealViewChangeRootFolder, Icon = Theme.Icons.Instance.AttachFolderIcon};
        _unlinkRootFolderCommand = new DelegateCommand(UnlinkRootFolder) {Caption = Resources.RealViewUnlinkRootFolder, Icon = Theme.Icons.Instance.RecycleBinIcon};
        _setGeoDataSourceCommand = new DelegateCommand<IDataObject>(SetGeoDataSource) { Icon = Theme.Icons.Instance.EmptyIcon };
        _toggleObjectsOnSceneVisibilityCommand = new ToggleDelegateCommand(OnSceneToggleStateChanged)
        {
            Caption = Resources.RealViewShowOnScene,
            Icon = Icons.Instance.ToggleRealViewObjectsVisibility
        };
        _toggleUsePhotoFieldOfViewCommand = new ToggleDelegateCommand(OnUsePhotoFieldOfViewToggleStateChanged)
        {
            Caption = Resources.RealViewUsePhotoFieldOfView,
            Icon = Icons.Instance.FieldOfViewIcon
        };
    }

    /// <summary>
    /// Adds items in display order. The open button added here is later removed and re-inserted
    /// before the open-with button by InvalidateToolbar, so that button must stay in ToolbarItems.
    /// </summary>
    private void InitToolbar()
    {
        ToolbarItems.Clear();

        var toolbarBuilder = new ToolbarBuilder(ToolbarItems);

        // geo data source
        _geoDataSourceMenuButton = (ToolbarMenuButtonItem)toolbarBuilder.AddMenuItem("miRealViewGeoSource");
        _geoDataSourceMenuButton
            .WithHeader(Resources.RealViewGeoDataSources)
            .WithIcon(Icons.Instance.GeoDataSourceIcon)
            .WithShowCaption(false);
        // Rebuilt each time the submenu opens. Only model parts with full GeoData are offered,
        // ordered by name, with the current source checked; when none qualifies, a single disabled
        // placeholder is shown instead.
        _geoDataSourceMenuButton.SubmenuRequested += (o, e) =>
        {
            if (HasGeoDataSources())
            {
                // Every model part is projected with its name attribute; parts without full
                // GeoData are skipped inside the loop.
                foreach (var geoDataSource in _modelParts
                    .Select(kvp => new {Id = kvp.Key, Source = kvp.Value, Name = kvp.Value.Attributes["name"].ToString() })
                    .OrderBy(x => x.Name))
                {
                    if (_geoData.ContainsKey(geoDataSource.Id) && _geoData[geoDataSource.Id].IsFull)
                    {
                        e.Builder.AddToggleItem($"miRealViewGeoDataSource_{geoDataSource.Name}")
                            .WithIsChecked(GeoDataSource?.Id == geoDataSource.Id)
                            .WithHeader(geoDataSource.Name)
                            .WithCommand(_setGeoDataSourceCommand)
                            .WithCommandParameter(geoDataSource.Source);
                    }
                }
            }
            else
            {
                e.Builder.AddButtonItem("miRealViewNoGeoDataSource")
                    .WithHeader(Resources.RealViewNoGeoDataSources)
                    .WithIsEnabled(false);
            }
        };
        toolbarBuilder.AddSeparator();

        // use photo FOV
        toolbarBuilder.AddToggleItem("miRealViewUsePhotoFieldOfViewCommand")
            .WithStateCommand(_toggleUsePhotoFieldOfViewCommand)
            .WithIsChecked(false)
            .WithShowCaption(false);

        toolbarBuilder.AddToggleItem("miRealViewShowObjectsOnSceneToggleCommand")
            .WithStateCommand(_toggleObjectsOnSceneVisibilityCommand)
            .WithIsChecked(false)
            .WithShowCaption(false);

        // Name and Date are the only property names the comparer handles; any other name would
        // reach its NotSupportedException branch.
        var sortingProperties = new List<string> {nameof(IBrowserItem.Name), nameof(IBrowserItem.Date)};
        _sortToolbarButton = (ToolbarMenuButtonItem)toolbarBuilder.AddMenuItem("miRealViewBrowserSortButton")
            .WithIsEnabled(true)
            .WithHeader(Resources.SortingMenuHeader)
            .WithShowCaption(false);
        // Clicking the active property flips its direction: the parameter carries the opposite of
        // the current direction, and the arrow shows the current one. Inactive properties always
        // start ascending with no icon. Example: while sorted by Name ascending, the Name entry
        // carries Name descending with the up arrow, and Date carries Date ascending.
        _sortToolbarButton.SubmenuRequested += (o, e) =>
        {
            foreach (string sortProperty in sortingProperties)
            {
                var direction = ListSortDirection.Ascending;
                ImageSource icon = null;
                if (_browserItemComparer.SortDescription.HasValue && _browserItemComparer.SortDescription.Value.PropertyName == sortProperty)
                {
                    if (_browserItemComparer.SortDescription.Value.Direction == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                        icon = Theme.Icons.Instance.UpArrowIcon;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                        icon = Theme.Icons.Instance.DownArrowIcon;
                    }
                }
                e.Builder.AddButtonItem($"mi{sortProperty}")
                    .WithHeader(Resources.ResourceManager.GetString(sortProperty))
                    .WithCommand(_sortCommand)
                    .WithCommandParameter(new SortDescription(sortProperty, direction))
                    .WithIcon(icon);
            }
        };
        // Initial order is name ascending. The call also sets the sort button icon, so
        // _sortToolbarButton must already be assigned above.
        SetSortState(new SortDescription(nameof(IBrowserItem.Name), ListSortDirection.Ascending));

        toolbarBuilder.AddSeparator();
        // Created along with the toolbar but shown only while something is selected;
        // InvalidateToolbar manages its presence.
        _openToolbarButton = (ToolbarButtonItem)toolbarBuilder.AddButtonItem("miRealViewOpenSelectedItemCommand");
        _openToolbarButton
            .WithCommand(OpenSelectedItemCommand)
            .WithShowCaption(false);

        _openSelectedPhotoWithAppToolbarButton = (ToolbarMenuButtonItem)toolbarBuilder.AddMenuItem("miRealViewOpenWithApp");
        _openSelectedPhotoWithAppToolbarButton
            .WithHeader(Resources.OpenWith)
            .WithIcon(Theme.Icons.Instance.OpenWithIcon)
            .WithShowCaption(false)
            .WithIsEnabled(false);
        // Applications are listed afresh each time the menu opens, with item ids built from only
        // the letters and digits of each name. The choose-program entry always comes last,
        // preceded by a separator only when applications were listed.
        _openSelectedPhotoWithAppToolbarButton.SubmenuRequested += (o, e) =>
        {
            var applications = SupportedApplications.ToList();
            foreach (var application in applications)
            {
                e.Builder.AddButtonItem($"miRealViewApp_{string.Concat(application.Name.Where(char.IsLetterOrDigit))}")
                    .WithHeader(application.Name)
                    .WithIcon(application.ImageSource)
                    .WithCommand(_openSelectedPhotoWithAppCommand)
                    .WithCommandParameter(application.Executable);
            }

            if (applications.Any())
            {
                e.Builder.AddSeparator();
            }

            e.Builder.AddButtonItem("miRealViewChooseApp")
                .WithCommand(_openSelectedPhotoWithOtherAppCommand);
        };
        toolbarBuilder.AddSeparator();
        toolbarBuilder.AddButtonItem("miRealViewSetCameraPositionForSelectedPhotoCommand")
            .WithCommand(_setCameraPositionForSelectedPhotoCommand)
            .WithShowCaption(false);
        toolbarBuilder.AddSeparator();
        toolbarBuilder.AddButtonItem("miRealViewShowSelectedItemOnDiskCommand")
            .WithCommand(_showSelectedItemOnDiskCommand)
            .WithShowCaption(false);
    }

    /// <summary>
    /// Keeps the open button present only while an item is selected, inserted just before the
    /// open-with button, and swaps its icon for photos. When membership changed, the collection is
    /// cleared and refilled in the same order, and Clear makes bound controls receive a reset
    /// notification.
    /// </summary>
    private void InvalidateToolbar()
    {
        bool refreshToolbar = false;
        if (SelectedItem == null)
        {
            refreshToolbar = ToolbarItems.Remove(_openToolbarButton);
        }
        else
        {
            _openToolbarButton.WithIcon(SelectedItem is BrowserPhotoItem
                ? Icons.Instance.OpenPhotoIcon
                : Theme.Icons.Instance.OpenIcon);
            if (!ToolbarItems.Contains(_openToolbarButton))
            {
                ToolbarItems.Insert(ToolbarItems.IndexOf(_openSelectedPhotoWithAppToolbarButton), _openToolbarButton);
                refreshToolbar = true;
            }
        }

        if (refreshToolbar)
        {
            var toolbarItems = ToolbarItems.ToList();
            ToolbarItems.Clear();
            toolbarItems.ForEach(i => ToolbarItems.Add(i));
        }
    }

    /// <summary>
    /// Ascending gets the ascending icon and descending the generic sort icon. Refresh reapplies
    /// the comparer to the view.
    /// </summary>
    private void SetSortState(SortDescription? sortDescription)
    {
        if (!sortDescription.HasValue)
            return;
        _sortToolbarButton.Icon = sortDescription.Value.Direction == ListSortDirection.Ascending
            ? Theme.Icons.Instance.AscSortIcon
            : Theme.Icons.Instance.SortIcon;
        _browserItemComparer.SortDescription = sortDescription.Value;
        RealViewSource.View.Refresh();
    }




    // Real View attributes logic

    private Guid GetLinkedRootFolderId(IDataObject coordinationModel)
    {
        // A missing attribute gives Guid.Empty, which GetLinkedRootFolder treats as no link. A
        // stored value that is not a Guid makes Guid.Parse throw.
        return coordinationModel.Attributes.TryGetValue(ROOT_FOLDER_ID_ATTRIBUTE_NAME, out var id)
            ? Guid.Parse(id.ToString())
            : Guid.Empty;
    }

    private async Task<IDataObject> GetLinkedRootFolder(IDataObject coordinationModel)
    {
        var rootFolderId = GetLinkedRootFolderId(coordinationModel);
        return rootFolderId == Guid.Empty ? null : await _repository.GetObjectAsync(rootFolderId, _dispatcher);
    }

    /// <summary>
    /// async void; when no folder is linked, the current listing stays as it is. Otherwise the
    /// history is cleared first, so ChangeDirectory shows the root without an up entry.
    /// </summary>
    private async void SetLinkedRootFolder()
    {
        var rootFolder = await GetLinkedRootFolder(_coordinationModel);
        if (rootFolder == null) return;

        _rootDirectory = rootFolder;
        _paths.Clear();
        ChangeDirectory(_rootDirectory);
    }



    // navigation logic

    private async void ChangeDirectory(IDataObject parent)
    {
        // Resets everything tied to the previous directory before loading: subscriptions, items,
        // pending loads and, when shown, scene objects. The new directory is subscribed before its
        // children load, so children added later reach ParentItemUpdated.
        _currentDirectory = parent;
        UnsubscribeItems();
        SubscribeForParentItemUpdates(_currentDirectory.Id);
        _items.Clear();
        _realViewItems.Clear();
        _childrenIdsToBeLoaded.Clear();
        _photoLoadingQueue.Clear();
        _currentlyLoadingPhoto = null;
        // IsLoading is turned off here and back on only when there are children, so an empty
        // folder never shows the loading state.
        IsLoading = false;
        if (_toggleObjectsOnSceneVisibilityCommand.IsChecked)
        {
            ClearSceneObjects();
        }

        // Only a nested directory gets the up entry; the root itself has none because the stack is
        // empty there.
        if (_paths.Any())
        {
            var rootItem = new BrowserRootItem(this);
            _realViewItems.Add(rootItem);
        }

        if (!_currentDirectory.Children.Any()) return;

        IsLoading = true;
        await AddChildren(_currentDirectory.Children);
    }

    /// <summary>
    /// Opens the folder picker preselected at the current link's storage path and returns if it is
    /// cancelled. A folder is accepted only if it is the project itself or has the project in its
    /// context. Acceptance writes the attribute; a rejected folder shows a message and reopens the
    /// picker, repeating until a valid folder is chosen or the dialog is cancelled.
    /// </summary>
    private async void LinkRootFolder()
    {
        if (_coordinationModel == null) return;
        var rootFolder = await GetLinkedRootFolder(_coordinationModel);
        var currentPath = rootFolder == null ? null : _repository.GetStoragePath(rootFolder.Id);
        var selectedNodePath = _dialogService.ShowSelectSourceFolderDialog(_repository, Resources.RealViewSelectStorageFolder, string.Empty, currentPath);
        if (selectedNodePath == null) return;

        // Takes the first storage object resolved for the chosen path.
        var selectedNode = _repository.GetStorageObjects(new[] {selectedNodePath}).First().DataObject;
        // Context is compared with == true, so a null context counts as outside the project.
        if (selectedNode.Id == _project.Id || selectedNode.Context()?.Contains(_project.Id) == true)
        {
            _modifier.EditById(_coordinationModel.Id).SetAttribute(ROOT_FOLDER_ID_ATTRIBUTE_NAME, selectedNode.Id);
            _modifier.Apply();
        }
        else
        {
            _dialogService.ShowInfo(Resources.RealViewStorageFolderSelectionDialogErrorMessage, Resources.RealViewStorageFolderSelectionDialogErrorTitle);
            LinkRootFolder();
        }
    }

    /// <summary>
    /// Removes the link attribute and applies the change through _modifier; the browser is cleared
    /// and the tab hidden in CoordinationModelUpdated once the link is found gone.
    /// </summary>
    private void UnlinkRootFolder()
    {
        _modifier.EditById(_coordinationModel.Id).RemoveAttribute(ROOT_FOLDER_ID_ATTRIBUTE_NAME);
        _modifier.Apply();
    }

    private void ShowSelectedItemOnDisk()
    {
        _dialogService.ShowElement(SelectedItem.Source.Id);
    }

    private bool CanShowSelectedItemOnDisk()
    {
        return SelectedItem != null && !(SelectedItem is BrowserRootItem);
    }

    private bool CanSetCameraPositionForSelectedPhoto()
    {
        // Needs a selected photo with metadata present and full origin GeoData; a null origin
        // gives false.
        return SelectedItem is BrowserPhotoItem {PhotoMetadata: { }} && (OriginGeoData?.IsFull ?? false);
    }

    /// <summary>
    /// Returns the storage path at once when the repository has one. Otherwise a callback is
    /// registered with the storage listener, the project is mounted, and the task completes when
    /// the listener reports the file path.
    /// </summary>
    private Task<string> GetSelectedPhotoPath()
    {
        if (!(SelectedItem is BrowserPhotoItem photoItem)) return null;

        string path = _repository.GetStoragePath(photoItem.Source.Id);
        if (path == null)
        {
            TaskCompletionSource<string> taskCompletionSource = new TaskCompletionSource<string>();
            _storageListener.AddCallback(photoItem.Source.Id, filePath => taskCompletionSource.SetResult(filePath));
            _repository.Mount(_project.Id);

            return taskCompletionSource.Task;
        }
        return Task.FromResult(path);
    }

    private bool CanOpenPhoto()
    {
        return SelectedItem is BrowserPhotoItem;
    }

    private bool CanOpenSelectedItem()
    {
        return SelectedItem != null;
    }

    /// <summary>
    /// Turning the toggle on creates scene objects for every photo in the directory; turning it off
    /// removes them all.
    /// </summary>
    private void OnSceneToggleStateChanged(ToggleDelegateCommand command)
    {
        if (command.IsChecked)
        {
            AddOrUpdateSceneObjects();
        }
        else
        {
            ClearSceneObjects();
        }
    }

    /// <summary>
    /// Only turning the toggle off acts, by restoring the default angle; turning it on takes effect
    /// at the next camera move to a photo.
    /// </summary>
    private void OnUsePhotoFieldOfViewToggleStateChanged(ToggleDelegateCommand command)
    {
        if (!command.IsChecked)
        {
            RestoreCameraDefaultFieldOfView();
        }
    }

    /// <summary>
    /// Skips when the render view gives no camera or the camera already uses 0.78, so no redundant
    /// camera update is sent.
    /// </summary>
    private void RestoreCameraDefaultFieldOfView()
    {
        var cameraPosition = _renderViewerViewModel.GetCameraPosition();
        if (cameraPosition == null || Math.Abs(cameraPosition.Angle - 0.78f) < double.Epsilon)
            return;
        cameraPosition.Angle = 0.78f;
        _renderViewerViewModel.SetCameraPosition(cameraPosition);
    }

    /// <summary>
    /// Rebuilds the scene object of every photo in the current directory. A selected photo left
    /// without a scene object, because no position could be derived, is deselected.
    /// </summary>
    private void AddOrUpdateSceneObjects()
    {
        foreach (var item in _items)
        {
            if (item.Value is BrowserPhotoItem photo)
            {
                AddOrUpdateSceneObject(photo);
            }
        }

        if (SelectedItem is BrowserPhotoItem && !_photoIdToSceneObjectId.ContainsKey(SelectedItem.Source.Id))
        {
            SelectedItem = null;
        }
    }

    private void RepositionSceneObjects()
    {
        if (!_toggleObjectsOnSceneVisibilityCommand.IsChecked)
            return;

        AddOrUpdateSceneObjects();
    }

    /// <summary>
    /// Deletes before adding so a photo never has two scene objects and the maps stay one-to-one. A
    /// selected photo is reselected because its object id now comes fresh from AddRealViewObject.
    /// </summary>
    private void AddOrUpdateSceneObject(BrowserPhotoItem photo)
    {
        if (!_toggleObjectsOnSceneVisibilityCommand.IsChecked)
            return;

        DeleteSceneObject(photo);
        AddSceneObject(photo);

        if (SelectedItem == photo)
        {
            SelectSceneObject(photo);
        }
    }

    /// <summary>
    /// Photos without a derivable position get no scene object. Dictionary.Add throws on a
    /// duplicate key, so callers remove the old object first.
    /// </summary>
    private void AddSceneObject(BrowserPhotoItem photo)
    {
        var photoPosition = photo.GetPhotoPosition(OriginGeoData);
        if (photoPosition == null)
            return;
        var objectId = _renderViewerViewModel.AddRealViewObject(photoPosition.X, photoPosition.Y, photoPosition.Z, photoPosition.InvertedYaw, photoPosition.Pitch);
        _photoIdToSceneObjectId.Add(photo.Source.Id, objectId);
        _sceneObjectIdToPhoto.Add(objectId, photo);
    }

    /// <summary>
    /// Does nothing for a photo that has no scene object; otherwise both maps and the render view
    /// drop it.
    /// </summary>
    private void DeleteSceneObject(BrowserPhotoItem photo)
    {
        if (_photoIdToSceneObjectId.TryGetValue(photo.Source.Id, out var objectId))
        {
            _photoIdToSceneObjectId.Remove(photo.Source.Id);
            _sceneObjectIdToPhoto.Remove(objectId);
            _renderViewerViewModel.DeleteRealViewObject(objectId);
        }
    }

    private void SelectSceneObject(BrowserPhotoItem photo)
    {
        if (!_toggleObjectsOnSceneVisibilityCommand.IsChecked)
            return;
        _photoIdToSceneObjectId.TryGetValue(photo.Source.Id, out var objectId);
        _renderViewerViewModel.SelectRealViewObject(objectId, photo.Source.Id);
    }

    /// <summary>
    /// Clears both maps together with the render view's objects, so ids never outlive their scene
    /// objects.
    /// </summary>
    public void ClearSceneObjects()
    {
        _photoIdToSceneObjectId.Clear();
        _sceneObjectIdToPhoto.Clear();
        _renderViewerViewModel.ClearRealViewObjects();
    }

    /// <summary>
    /// Replacing the coordination model subscription also disposes every model part subscription.
    /// </summary>
    private void SubscribeForCoordinationModelUpdates(Guid id)
    {
        UnsubscribeCoordinationModel();
        _coordinationModelSubscription = SubscribeForObjectUpdates(id, CoordinationModelUpdated);
    }

    /// <summary>
    /// One subscription per model part id; repeated calls for the same id are ignored.
    /// </summary>
    private void SubscribeForModelPartUpdates(Guid id)
    {
        lock (_modelPartsSubscriptions)
        {
            if (_modelPartsSubscriptions.ContainsKey(id))
                return;
            var subscription = SubscribeForObjectUpdates(id, ModelPartUpdated);
            _modelPartsSubscriptions.Add(id, subscription);
        }
    }

    private void SubscribeForParentItemUpdates(Guid id)
    {
        SubscribeForItemUpdates(id, ParentItemUpdated);
    }

    private void SubscribeForChildItemUpdates(Guid id)
    {
        SubscribeForItemUpdates(id, ChildItemUpdated);
    }

    /// <summary>
    /// Ids already subscribed are skipped, so each id keeps the handler of its first subscription
    /// until it is unsubscribed.
    /// </summary>
    private void SubscribeForItemUpdates(Guid id, Action<IDataObject> action)
    {
        if (_itemsSubscriptions.ContainsKey(id))
            return;
        var subscription = SubscribeForObjectUpdates(id, action);
        _itemsSubscriptions.Add(id, subscription);
    }

    /// <summary>
    /// Only loaded, synchronized states reach the handler; intermediate states are filtered out.
    /// </summary>
    private IDisposable SubscribeForObjectUpdates(Guid id, Action<IDataObject> action)
    {
        return _repository.SubscribeObjects(new[] {id })
            .Where(x => x.State == DataState.Loaded && x.SynchronizationState == SynchronizationState.Synchronized)
            .Subscribe(action);
    }

    /// <summary>
    /// Every update reloads model parts and geo data. With a folder open, losing the link clears
    /// the browser, restores the camera angle and hides the tab, while a changed link reopens from
    /// the new root. With no folder open, a newly present link shows the tab and opens the folder.
    /// </summary>
    private void CoordinationModelUpdated(IDataObject dataObject)
    {
        _coordinationModel = dataObject;
        UpdateGeoDataSource();

        if (_rootDirectory != null)
        {
            if (!HasLinkedRootFolder)
            {
                Clear();
                RestoreCameraDefaultFieldOfView();
                IsVisible = false;
                if (IsSelected)
                {
                    UnselectTabWithDefaultTabSelection();
                }
            }
            else
            {
                var updatedLinkedRootFolderId = GetLinkedRootFolderId(dataObject);
                if (!updatedLinkedRootFolderId.Equals(_rootDirectory?.Id))
                {
                    SetLinkedRootFolder();
                }
            }
        }
        else
        {
            if (HasLinkedRootFolder)
            {
                IsVisible = true;
                SetLinkedRootFolder();
            }
        }
    }

    /// <summary>
    /// A deleted, recycled or forbidden part leaves both maps, and if it was the geo source, the
    /// source is cleared. Otherwise the part and its GeoData are refreshed. The current source is
    /// dropped when its data is now missing or incomplete; otherwise the new data becomes the
    /// origin and scene objects move.
    /// </summary>
    private void ModelPartUpdated(IDataObject dataObject)
    {
        if (dataObject.ObjectStateInfo.State == ObjectState.DeletedPermanently ||
            dataObject.ObjectStateInfo.State == ObjectState.InRecycleBin ||
            dataObject.IsForbidden())
        {
            _modelParts.Remove(dataObject.Id);
            _geoData.Remove(dataObject.Id);
            UnsubscribeItem(dataObject.Id);
            if (GeoDataSource?.Id == dataObject.Id)
            {
                SetGeoDataSource(null);
            }
        }
        else
        {
            _modelParts[dataObject.Id] = dataObject;
            var updatedGeoData = GetGeoDataFromModelPart(dataObject);
            if (updatedGeoData == null && _geoData.ContainsKey(dataObject.Id))
            {
                _geoData.Remove(dataObject.Id);
            }
            else if (updatedGeoData != null)
            {
                _geoData[dataObject.Id] = updatedGeoData;
            }

            if (GeoDataSource?.Id == dataObject.Id)
            {
                if (updatedGeoData == null || !updatedGeoData.IsFull)
                {
                    SetGeoDataSource(null);
                }
                else
                {
                    OriginGeoData = updatedGeoData;
                }
            }
        }
    }

    /// <summary>
    /// Adds only children not yet listed. Removed children are handled by their own subscriptions
    /// in ChildItemUpdated. Refresh re-sorts after the additions.
    /// </summary>
    private async void ParentItemUpdated(IDataObject dataObject)
    {
        var newChildren = dataObject.Children.Where(c => !_items.ContainsKey(c)).ToList();
        if (!newChildren.Any())
            return;
        await AddChildren(newChildren);
        RealViewSource.View.Refresh();
    }

    /// <summary>
    /// A child that is still valid and still in this directory is updated in place, with a re-sort
    /// only when Update reports a change. A child that was deleted, recycled, made forbidden or
    /// moved elsewhere is removed: the selection is cleared first, then the item, its subscription
    /// and its scene object.
    /// </summary>
    private void ChildItemUpdated(IDataObject dataObject)
    {
        if (dataObject.ObjectStateInfo.State != ObjectState.DeletedPermanently
            && dataObject.ObjectStateInfo.State != ObjectState.InRecycleBin
            && !dataObject.IsForbidden()
            && dataObject.ParentId == _currentDirectory?.Id)
        {
            if (_items[dataObject.Id].Update(dataObject))
            {
                RealViewSource.View.Refresh();
            }
            return;
        }

        if (!_items.ContainsKey(dataObject.Id))
            return;
        var item = _items[dataObject.Id];
        if (SelectedItem == item)
        {
            SelectedItem = null;
        }
        _items.Remove(dataObject.Id);
        _realViewItems.Remove(item);
        UnsubscribeItem(dataObject.Id);

        if (item is BrowserPhotoItem photoItem)
        {
            DeleteSceneObject(photoItem);
        }
    }

    // adds items by objects from real view object's children
    private async Task AddChildren(ICollection<Guid> children)
    {
        // Ids are marked pending before the fetch, so AddChild accepts only requested objects and
        // CheckIsLoaded keeps IsLoading on until each one has arrived.
        foreach (var id in children)
        {
            _childrenIdsToBeLoaded.Add(id);
        }

        var objects = await _repository.GetObjectsAsync(children.ToArray(), _dispatcher);

        foreach (var child in objects)
        {
            AddChild(child);
        }
    }

    // adds item by object
    private void AddChild(IDataObject child)
    {
        // Objects not pending are ignored, for example ones from a directory that ChangeDirectory
        // has since replaced. Each accepted object counts as loaded, even a type that ends up with
        // no item.
        if (!_childrenIdsToBeLoaded.Contains(child.Id))
            return;
        _childrenIdsToBeLoaded.Remove(child.Id);
        CheckIsLoaded();
        if (_items.ContainsKey(child.Id))
            return;
        if (child.Type.Id == _folderType.Id)
        {
            var folderItem = new BrowserFolderItem(child, this);
            AddChildItem(folderItem);
        }
        else if (child.Type.Id == _fileType.Id)
        {
            // The extension is the text after the last dot, matched without regard to case. For
            // example, "IMG.01.JPEG" gives "JPEG" and qualifies, while a name without a dot yields
            // the whole name and fails.
            var extension = child.DisplayName.Split('.').Last();
            if (string.Equals(extension, "jpeg", StringComparison.OrdinalIgnoreCase) || string.Equals(extension, "jpg", StringComparison.OrdinalIgnoreCase))
            {
                var photoItem = new BrowserPhotoItem(child, this, _photoLoader);
                AddChildItem(photoItem);
                // The first photo starts loading at once; later ones wait in the queue until
                // OnPhotoItemUpdated reaches them.
                if (_currentlyLoadingPhoto == null)
                {
                    _currentlyLoadingPhoto = photoItem;
                    IsLoading = true;
                    photoItem.Load();
                }
                else
                {
                    _photoLoadingQueue.Enqueue(photoItem);
                }
            }
        }
    }

    /// <summary>
    /// The per-child subscription lets ChildItemUpdated follow edits, moves and deletions of this
    /// item.
    /// </summary>
    private void AddChildItem(IBrowserItem item)
    {
        _realViewItems.Add(item);
        _items.Add(item.Source.Id, item);
        SubscribeForChildItemUpdates(item.Source.Id);
    }

    /// <summary>
    /// Loading ends only when nothing is pending in any of the three stages: object fetch, photo
    /// queue, and the current photo load.
    /// </summary>
    private void CheckIsLoaded()
    {
        if (!_childrenIdsToBeLoaded.Any() && !_photoLoadingQueue.Any() && _currentlyLoadingPhoto == null)
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Resets the browsing state, drops item subscriptions, invalidates the storage listener and
    /// turns both toggles off.
    /// </summary>
    private void Clear()
    {
        UnsubscribeItems();
        _realViewItems.Clear();
        _paths.Clear();
        _rootDirectory = null;
        _currentDirectory = null;
        _storageListener.Invalidate();
        _toggleObjectsOnSceneVisibilityCommand.IsChecked = false;
        _toggleUsePhotoFieldOfViewCommand.IsChecked = false;
    }

    private void UnsubscribeCoordinationModel()
    {
        UnsubscribeModelParts();

        _coordinationModelSubscription?.Dispose();
        _coordinationModelSubscription = null;
    }

    private void UnsubscribeModelParts()
    {
        foreach (var subscription in _modelPartsSubscriptions.Values)
        {
            subscription.Dispose();
        }

        _modelPartsSubscriptions.Clear();
    }

    private void UnsubscribeItems()
    {
        foreach (var subscription in _itemsSubscriptions.Values)
        {
            subscription.Dispose();
        }

        _itemsSubscriptions.Clear();
        _items.Clear();
    }

    private void UnsubscribeItem(Guid id)
    {
        if (_itemsSubscriptions.ContainsKey(id))
        {
            _itemsSubscriptions[id].Dispose();
            _itemsSubscriptions.Remove(id);
        }
    }

    /// <summary>
    /// Disposes every repository subscription: the coordination model, its model parts and the
    /// listed items.
    /// </summary>
    public void Dispose()
    {
        UnsubscribeCoordinationModel();
        UnsubscribeItems();
    }

    /// <summary>
    /// async void reload of all model parts: old subscriptions and maps are discarded, and then
    /// each part is stored, its geoData attribute parsed as JSON, and subscribed. Afterwards the
    /// stored source id picks GeoDataSource; an id no longer among the parts is passed on as
    /// SetGeoDataSource(null).
    /// </summary>
    private async void UpdateGeoDataSource(bool disableMenuButtonWhileLoading = false)
    {
        if (disableMenuButtonWhileLoading)
        {
            _geoDataSourceMenuButton.WithIsEnabled(false);
        }

        UnsubscribeModelParts();
        _modelParts.Clear();
        _geoData.Clear();

        foreach (var modelPart in await GetModelParts(_coordinationModel))
        {
            _modelParts[modelPart.Id] = modelPart;
            if (modelPart.Attributes.TryGetValue("geoData", out var serializedGeoData))
            {
                _geoData[modelPart.Id] = JsonConvert.DeserializeObject<GeoData>(serializedGeoData.ToString());
            }
            SubscribeForModelPartUpdates(modelPart.Id);
        }

        if (_coordinationModel.Attributes.TryGetValue(GEO_DATA_SOURCE_ID_ATTRIBUTE_NAME, out var id))
        {
            var geoDataSourceId = Guid.Parse(id.ToString());
            if (!_modelParts.ContainsKey(geoDataSourceId))
            {
                SetGeoDataSource(null);
            }
            else
            {
                var geoDataSource = _modelParts[geoDataSourceId];
                // Direct property assignment does not write the attribute back, since the id was
                // just read from it.
                GeoDataSource = geoDataSource;
            }
        }
        else
        {
            GeoDataSource = null;
        }

        if (disableMenuButtonWhileLoading)
        {
            _geoDataSourceMenuButton.WithIsEnabled(true);
        }
    }

    /// <summary>
    /// Equal ids, including both null, change nothing. Otherwise the property updates the origin,
    /// and the attribute is set or removed on the coordination model and applied.
    /// </summary>
    private void SetGeoDataSource(IDataObject modelPart)
    {
        if (GeoDataSource?.Id == modelPart?.Id)
            return;

        GeoDataSource = modelPart;
        var coordinationModelBuilder = _modifier.EditById(_coordinationModel.Id);
        if (modelPart == null)
        {
            coordinationModelBuilder.RemoveAttribute(GEO_DATA_SOURCE_ID_ATTRIBUTE_NAME);
        }
        else
        {
            coordinationModelBuilder.SetAttribute(GEO_DATA_SOURCE_ID_ATTRIBUTE_NAME, modelPart.Id);
        }
        _modifier.Apply();
    }

    private bool HasGeoDataSources()
    {
        // Counts only full GeoData, matching the entries the geo data submenu offers.
        return _geoData.Any(g => g.Value.IsFull);
    }

    /// <summary>
    /// Fetches all children and keeps those of the model part type; a model without children yields
    /// an empty sequence without a fetch.
    /// </summary>
    private async Task<IEnumerable<IDataObject>> GetModelParts(IDataObject coordinationModel)
    {
        var children = coordinationModel.Children;
        if (children == null || !children.Any())
            return Enumerable.Empty<IDataObject>();
        return (await _repository.GetObjectsAsync(children.ToArray(), _dispatcher)).Where(c => c.Type.Id == _modelPartType.Id);
    }

    /// <summary>
    /// A null part or a missing attribute gives null; otherwise the attribute text is deserialized
    /// with Newtonsoft.Json.
    /// </summary>
    private GeoData GetGeoDataFromModelPart(IDataObject modelPart)
    {
        return modelPart != null && modelPart.Attributes.TryGetValue("geoData", out var serializedGeoData)
            ? JsonConvert.DeserializeObject<GeoData>(serializedGeoData.ToString())
            : null;
    }

    /// <summary>
    /// Used when the tab becomes hidden while selected, so the right panel falls back to its
    /// default tab.
    /// </summary>
    private void UnselectTabWithDefaultTabSelection()
    {
        IsSelected = false;
        _tabViewModel.SelectDefaultRightPanelTab();
    }

    /// <summary>
    /// Orders items with null first, then the root entry before everything, then folders before
    /// photos, and only then by the chosen property. Names compare ordinally, so "B" sorts before
    /// "a", and descending negates the result.
    /// </summary>
    private class BrowserItemComparer : IComparer
    {
        public SortDescription? SortDescription { get; set; }

        public int Compare(object x, object y)
        {
            var viewModel1 = (IBrowserItem)x;
            var viewModel2 = (IBrowserItem)y;

            if (viewModel1 == null && viewModel2 == null)
                return 0;
            if (viewModel1 == null)
                return -1;
            if (viewModel2 == null)
                return 1;

            if (viewModel1 is BrowserRootItem)
                return -1;

            if (viewModel2 is BrowserRootItem)
                return 1;

            if (viewModel1 is BrowserFolderItem && viewModel2 is BrowserPhotoItem)
                return -1;

            if (viewModel1 is BrowserPhotoItem && viewModel2 is BrowserFolderItem)
                return 1;

            // With no description set, items fall back to ascending ordinal name order.
            if (SortDescription == null)
                return StringComparer.Ordinal.Compare(viewModel1.Name, viewModel2.Name);

            var sortDescription = SortDescription.Value;
            switch (sortDescription.PropertyName)
            {
                case nameof(BrowserFolderItem.Name):
                {
                    var comparingResult = StringComparer.Ordinal.Compare(viewModel1.Name, viewModel2.Name);
                    return sortDescription.Direction == ListSortDirection.Descending ? -comparingResult : comparingResult;
                }
                case nameof(BrowserPhotoItem.Date):
                {
                    if (!viewModel1.Date.HasValue || !viewModel2.Date.HasValue) throw new ArgumentException();
                    int comparingResult = DateTime.Compare(viewModel1.Date.Value, viewModel2.Date.Value);
                    return sortDescription.Direction == ListSortDirection.Descending ? -comparingResult : comparingResult;
                }
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
