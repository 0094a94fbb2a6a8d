/*
 * Declares the contracts that connect the viewer's pieces: command activeness, search-set storage
 * and navigation, model version control, viewpoints, render settings, scene updates and
 * search-panel fields. These interfaces are spread over several namespaces in one file. Several
 * members share types across interfaces. For example, the fields dictionary returned by
 * ISearchSetModelFieldsReader.GetModelPartFields is exactly the type that
 * ISearchSetFieldsInfoProvider.UpdateModelFields accepts. The flag enums here are meant to be
 * combined with bitwise OR, so each named bit is a distinct power of two.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.SDK.Search;
using System.ComponentModel.Composition;
using Welletec.Prism.Commands;
using System.Windows.Input;
using System;
using Newtonsoft.Json;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using System.Collections.Generic;
using System.Drawing;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.Dialogs;
using Welletec.Pilot.BimUtils.Database;
using System.Threading.Tasks;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using Welletec.Pilot.BimViewer.Viewer.Viewpoints;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.BimViewer.Viewer.SearchSets;

namespace Welletec.Prism.Commands
{
    /// <summary>
    /// Pairs a settable IsActive flag with an IsActiveChanged event, so listeners can react when an
    /// implementer's active state changes.
    /// </summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }

    /// <summary>
    /// Extends ICommand, so anything bound to a standard WPF command can also be told explicitly to
    /// re-check whether the command can run.
    /// </summary>
    public interface IRaiseCanExecuteChangedCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }
}

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab
{
    /// <summary>
    /// Implementers are disposable, so the owner of an instance must dispose it; it also exposes
    /// the search-set state through ISearchSetStateProvider.
    /// </summary>
    public interface ISearchItemsService :
        ISearchSetStateProvider,
        IDisposable
    {
        IRepositoryFolderObserver RepositoryFolderObserver { get; }

        Guid CreateSearchSetFolder(Guid parentId);
        /// <summary>
        /// A search set is described by the same three strings here as in RewriteSearchSet, so
        /// creating a set and overwriting an existing one take identical payloads.
        /// </summary>
        Guid CreateSearchSet(Guid parentId, string searchRequest, string collisionSearchSetString, string searchSetReferenceString);
        void RewriteSearchSet(Guid id, string searchReques, string collisionSearchSetString, string searchSetReferenceString);
        void EditSearchItemName(Guid id, string name);
        /// <summary>
        /// Takes a list, so several items can be removed in one call.
        /// </summary>
        void DeleteSearchItems(List<Guid> ids);
        /// <summary>
        /// The two rights checks differ in scope: one is keyed by an existing item's id, the other
        /// by the parent under which a child would be created.
        /// </summary>
        bool HasRightsToEditSearchItem(Guid id);
        bool HasRightsToCreateChild(Guid parentId);

        /// <summary>
        /// Takes a data object, whereas every other member here works with Guid ids.
        /// </summary>
        void SetRootSearchSetFolder(IDataObject rootFolder);
        IEnumerable<IDataObject> GetAllSearchSets();

        event EventHandler DataObjectsUpdated;
    }
}
namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab
{
    public interface ISearchSetTabNavigationService
    {
        void NavigateToSearchItem(Guid id, bool select);
        /// <summary>
        /// Takes the same three-string shape as CreateSearchSet, so a set can be shown without
        /// being stored first.
        /// </summary>
        void PreviewSearchSet(string searchRequest, string selectionRequests, string searchSetReferences);
    }
    public interface ISearchSetsBrowserCommandSource
    {
        ICommand RunSearchSetCommand { get; }
        ICommand OpenSelectedItemCommand { get; }
    }
}
namespace Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions
{
    public interface IVersionModelCommandSource
    {
        ICommand OpenSourceFileLocationCommand { get; }
        ICommand CopyLinkCommand { get; }
    }

    /// <summary>
    /// Receives version and model-part lifecycle notifications; the loaded and unloaded callbacks
    /// also carry a list of Guids alongside the model part.
    /// </summary>
    public interface IVersionsUpdater
    {
        /// <summary>
        /// Both trailing parameters are optional, so a call with only the versions uses refresh =
        /// true and passes a null context.
        /// </summary>
        void InvalidateVersions(IReadOnlyList<FileVersion> versions, bool refresh = true, List<Guid> modelPartContext = null);
        void UnloadVersions(IReadOnlyList<FileVersion> versions);
        void VersionsLoaded();
        void OnModelPartChanged(IModelPartInfo modelPartInfo);
        void OnModelPartLoaded(IModelPartInfo modelPartInfo, List<Guid> remarks);
        void OnModelPartUnloaded(IModelPartInfo modelPartInfo, List<Guid> remarks);
    }
    /// <summary>
    /// Both revision properties are nullable DateTime, so either can be without a value;
    /// IsVersionActual tests any given DateTime rather than only the selected one.
    /// </summary>
    public interface IVersionController
    {
        bool IsActualVersion { get; }
        DateTime? ActualRevision { get; }
        DateTime? SelectedRevision { get; }

        void LoadVersion(DateTime revisionTo);
        void SelectVersion(DateTime version);
        bool IsVersionActual(DateTime version);
    }
}

namespace Welletec.Pilot.BimViewer.Viewer.Viewpoints
{
    /// <summary>
    /// These bits are meant to be combined. For example, CameraPosition | ClipPlanes is 2 | 8 = 10.
    /// </summary>
    [Flags]
    public enum ViewpointProperties
    {
        None = 0,
        /// <summary>
        /// All is its own bit with the value 1 and is not the union of the other members.
        /// CameraPosition | HiddenNodes gives 6, which does not contain the All bit.
        /// </summary>
        All = 1,
        CameraPosition = 1 << 1,
        HiddenNodes = 1 << 2,
        ClipPlanes = 1 << 3,
        ClipBoxes = 1 << 4,
        LoadedStates = 1 << 5,
        FullScreenshot = 1 << 6,
    }

    /// <summary>
    /// Describes one stored viewpoint: identity, imagery, camera, visibility, clipping and
    /// model-part load states. There are five settable HasStored flags.
    /// </summary>
    public interface IViewpointItem
    {
        Guid? Id { get; }

        IDataObject Source { get; }
        string Name { get; set; }
        string UserName { get; }
        DateTime? Date { get; }
        Bitmap Image { get; }
        Bitmap Screenshot { get; }
        System.Windows.Media.Imaging.BitmapImage Thumbnail { get; }
        CameraPosition CameraPosition { get; }
        List<ModelPartNodesVisibilityState> NodesVisibilityStates { get; }
        List<ClipPlane> ClipPlanes { get; }
        /// <summary>
        /// Each tuple pairs a model-part Guid with a bool. This is the same shape that
        /// IViewpointsService.GetModelPartsStates returns.
        /// </summary>
        List<(Guid, bool)> ModelPartsStates { get; }
        bool HasStoredCameraPosition { get; set; }
        bool HasStoredNodesVisibility { get; set; }
        bool HasStoredClipPlanes { get; set; }
        bool HasStoredLoadedStates { get; set; }
        bool HasStoredFullScreenshot { get; set; }

        bool Update(IDataObject viewpoint);
        void Restore();
        /// <summary>
        /// Returns the concrete ViewpointItem type rather than the interface.
        /// </summary>
        ViewpointItem Clone();
    }

    /// <summary>
    /// Reads, creates, edits, deletes and navigates viewpoints. Writes and navigation are
    /// asynchronous, while reads of a given viewpoint data object are synchronous.
    /// </summary>
    public interface IViewpointsService
    {
        Task<IEnumerable<IViewpointItem>> GetViewpointsForParentAsync(IDataObject parent);
        List<ModelPartNodesVisibilityState> GetNodesVisibilityStates(IDataObject viewpoint);
        List<(Guid, bool)> GetModelPartsStates(IDataObject viewpoint);
        Bitmap GetScreenshot(IDataObject viewpoint);
        byte[] GetScreenshotData(IDataObject viewpoint);
        Guid CreateViewpoint(Guid parentId, bool storeLoadedStates);
        /// <summary>
        /// Unlike the first overload, this one requires a name and makes storeLoadedStates
        /// optional, defaulting to false.
        /// </summary>
        Guid CreateViewpoint(Guid parentId, string viewpointName, bool storeLoadedStates = false);
        Guid CreateViewpointFolder(Guid parentId, string viewpointName);
        void EditViewpointFolder(Guid id, string newName);
        Task UpdateViewpointAsync(Guid id, ViewpointProperties properties);
        Task EditViewpointAsync(Guid id, ViewpointProperties properties);
        /// <summary>
        /// Same as the overload above, but also renames the viewpoint. The properties flags choose
        /// which parts are written, for example CameraPosition | LoadedStates = 2 | 32 = 34.
        /// </summary>
        Task EditViewpointAsync(Guid id, ViewpointProperties properties, string newName);
        Task DeleteViewpointsAsync(List<Guid> ids);

        Task NavigateToViewpointAsync(Guid id);
        Task NavigateToAndSelectViewpointAsync(Guid id);

        bool HasRightsToEditViewpoint(Guid id);
        bool HasRightsToCreateViewpoints(Guid parentId); 
    }
}

namespace Welletec.Pilot.BimViewer.Viewer.RenderView.Options
{
    /// <summary>
    /// Applies, reads and serializes display settings, all through the IDisplaySettings type.
    /// </summary>
    public interface IRenderSettingsManager
    {
        void ApplySettings(IDisplaySettings settings);

        IDisplaySettings GetSettings();

        void SerializeSettings(IDisplaySettings settings);
    }
}

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    /// <summary>
    /// This enum has ten direction bits, from 1 to 512, which can be held at the same time. For
    /// example, Forward | Left = 3. Zero has no named member.
    /// </summary>
    [Flags]
    enum ImpulseDirectionFlags
    {
        Forward = 1 << 0,
        Left = 1 << 1,
        Backward = 1 << 2,
        Right = 1 << 3,
        Down = 1 << 4,
        Up = 1 << 5,
        RotateLeft = 1 << 6,
        RotateRight = 1 << 7,
        RotateDown = 1 << 8,
        RotateUp = 1 << 9,
    }

    /// <summary>
    /// Not a flags enum. The members number 0 through 9 in order, and MEASURE_NONE is 0, which is
    /// also the default value.
    /// </summary>
    public enum MeasureTypes
    {
        MEASURE_NONE,
        MEASURE_EDGE_LINE,
        MEASURE_PERPENDICULAR_LINE,
        MEASURE_TWO_POINTS_LINE,
        MEASURE_TWO_POINTS_LINE_WITH_COORDINATES_DELTA,
        MEASURE_DIMENSIONS_TRIANGLE,
        MEASURE_POINT_TO_PLANE,
        MEASURE_POINT_COORDINATES,
        MEASURE_AREA,
        MEASURE_VOLUME,
    }

    /// <summary>
    /// A flags enum with three single-bit modes plus one combined value.
    /// </summary>
    [Flags]
    public enum NavigationFlags
    {
        None = 0,

        Pan = 0x0001,
        Rotate = 0x0002,
        Zoom = 0x0004,

        /// <summary>
        /// Pan | Zoom = 0x0001 | 0x0004 = 0x0005. Flight therefore reports both Pan and Zoom as
        /// set, but not Rotate (0x0002).
        /// </summary>
        Flight = Pan | Zoom,
    }

    public enum MoveModelPartType
    {
        None,
        Translate,
        Rotate,
        Align,
        Gizmo,
    }

    /// <summary>
    /// Plain sequential values 0, 1 and 2; not flags.
    /// </summary>
    public enum RedistributablePackageVersion
    {
        Vc2015X64,
        Vc2017X64,
        Vc2015To2019X64
    }

    /// <summary>
    /// Drives the rendered scene: meshes, colours, selection, touch points, clip planes and boxes,
    /// panoramas, point clouds and measurements. Implementers are disposable.
    /// </summary>
    public interface IUpdateScene : IDisposable
    {
        void SetCenterPoint(double x, double y, double z);

        void SetRenderOptions(RenderOptions options, MeasurementToolsSettings measureSets);

        void SetCameraPosition(CameraPosition position);

        void ZoomToFit(IfcNodeId[] ids, bool force = false);

        void ZoomToFitMesh(Point3dfm min, Point3dfm max);

        void CleanSingleMesh();

        void AddTessellation(Tessellation tessellation);

        void AddMeshes(IfcNode node, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, bool isVisible, bool isSelected);

        void RemoveMesh(IfcNodeId id);

        void AddCollisionMeshes(IReadOnlyList<(Guid, MeshProperties, Tessellation)> meshes);

        void RemoveCollisionMeshes(IReadOnlyList<Guid> ids);

        /// <summary>
        /// The data source type is an unconstrained generic, so any type can be passed.
        /// </summary>
        void AddCloudPoints<T>(T dataSource, string modelPartCacheDirectory, IfcNode node,
        Vector3d localOrigin, ModelPartPlacement modelPartPlacement, double scaling);

        /// <summary>
        /// Each colour channel is a byte, so every component ranges from 0 to 255.
        /// </summary>
        void ColorMesh(IfcNodeId id, byte r, byte g, byte b, byte a);

        void ColorMeshFromStyle(IfcNodeId id, byte r, byte g, byte b, byte a);

        void UncolorMesh(IfcNodeId id);

        void UncolorMeshFromStyle(IfcNodeId id);

        void SetMeshVisibility(IfcNodeId id, bool isVisible);

        /// <summary>
        /// Returns a nested type of MousePosIntersect.
        /// </summary>
        MousePosIntersect.ObjectType SetMeshSelection(IfcNodeId id, bool isSelected);

        void SetEdgesColor(IfcNodeId id, byte r, byte g, byte b, byte a);

        void SetDisplayMode(IfcNodeId id, DisplayMode displayMode);

        void SetCheckDepth(IfcNodeId id, bool isCheckDepth);

        void OnMeshesSelectionComplete(bool selected);

        /// <summary>
        /// Returns a uint, the same type that DeleteTouchPoint, SelectTouchPoint and
        /// SetTouchPointStatus take as their touch point id, each paired with an IfcNodeId.
        /// </summary>
        uint AddTouchPoint(Point3dfm placement,
            TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType,
            IfcNodeId nodeId);

        void DeleteTouchPoint(uint touchPointId, IfcNodeId nodeId);

        void SelectTouchPoint(uint touchPointId, bool showInList, IfcNodeId id);

        void UnselectTouchPoint();

        void SetTouchPointsVisibility(TouchPointType touchPointType, bool visible);

        void SetTouchPointStatus(uint touchPointId, string statusName, IfcNodeId id);

        /// <summary>
        /// AddClipPlane and AddClipBox both return uint; InvertClipPlane and DeleteClipPlane take
        /// uint ids.
        /// </summary>
        uint AddClipPlane(ClipPlane clipPlane);

        void InvertClipPlane(uint clipPlaneId);

        void DeleteClipPlane(uint clipPlaneId);

        void ClearClipPlanes();

        void DeleteSelectedClipBoxes();

        void ClearClipBoxes();

        List<ClipBoxData> GetClipBoxesData();

        uint AddClipBox(ClipBoxData clipBox);

        uint AddRealViewObject(double originX, double originY, double originZ, double yaw, double pitch);

        void SelectRealViewObject(uint objectId, Guid photoId);

        void DeleteRealViewObject(uint objectId);

        void ClearRealViewObjects();

        void Clear();

        void SetFps(float fps);

        void SetObjectsLoading();

        void UpdateBvh();

        void UpdateAllowedVirtualOrigins();

        void EnterPanoramaMode();

        void AddSphericalPanoramaImage(Bitmap bitmap, double[] rotationWxyz);

        void AddPerspectivePanoramaImage(Bitmap bitmap, double[] rotationWxyz, double focalLengthMeters, double principalPointXPx, double principalPointYPx, double pixelWidthMeters, double pixelHeightMeters);

        void SetPanoramaVisibilityFlags(bool hidePanoramaImage, bool hidePointCloud);

        void ExitPanoramaMode();

        void SetPointCloudPalette(uint[] argbColors);

        void SetPointCloudIntensityRange(float min, float max);

        void SetPointCloudAltitudeRange(float min, float max, bool isAutoAltitude);
        /// <summary>
        /// Toggles a per-model-part flag, keyed by the model part's Guid.
        /// </summary>
        void SetModelPartMovementLock(Guid modelPartId, bool flag);

        void MeasurementsRecalculate();
    }
}
namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.Dialogs
{
    /// <summary>
    /// Combines tree-node behaviour with two change-notification interfaces, so bindings and
    /// sorting can observe updates to Name and the other members.
    /// </summary>
    public interface ISearchSetSelectionItem : ITreeNode, System.ComponentModel.INotifyPropertyChanged, INotifySortPropertyChanged
    {
        string Name { get; set; }
        DateTime? Date { get; }
        IDataObject Source { get; }

        bool Update(IDataObject dataObject);
    }

    /// <summary>
    /// Search item and folder types are reported as plain ints.
    /// </summary>
    public interface ISearchSetTypeProvider
    {
        int GetSearchItemType();
        int GetSearchFolderType();
        void AddSelectionId(IDataObject obj);
        void RemoveSelectionId(IDataObject obj);
    }
}
namespace Welletec.Pilot.BimViewer.Viewer.SearchSets
{
    public interface ISearchPanelUpdater
    {
        void SearchServiceUpdated(IModelSearchServiceEx service);
        void ModelPartStateUpdated(SearchPanel.ModelPartsState state);
    }
}
namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel
{
    /// <summary>
    /// The result is a HashSet, so it holds each IfcNodeId at most once.
    /// </summary>
    public interface ISearchResultListener
    {
        void OnSearchSetResult(System.Collections.Generic.HashSet<IfcNodeId> result);
    }
}

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field.Abstractions
{
    public interface ISearchSetModelFieldsReader
    {
        /// <summary>
        /// Returns fields per model part, keyed by that part's Guid. The dictionary can be passed
        /// straight to ISearchSetFieldsInfoProvider.UpdateModelFields.
        /// </summary>
        IDictionary<Guid, SearchSetField[]> GetModelPartFields(IEnumerable<Guid> modelPartIds);
        void SetPredefinedValuesForField(string fieldName, PropertyDataType fieldType, IEnumerable<SearchSetFieldValue> values);
    }

    public interface ISearchSetFieldsInfoProvider
    {
        void UpdateModelFields(IDictionary<Guid, SearchSetField[]> fieldsByModelParts);
        List<string> GetCategoriesForField(string fieldName, PropertyDataType fieldType);
        /// <summary>
        /// dataType is optional and defaults to null, so callers can look a field up by category
        /// and name alone.
        /// </summary>
        SearchSetField GetField(string categoryName, string fieldName, PropertyDataType? dataType = null);
        List<SearchSetField> GetFieldsForCategory(string categoryName, string fieldName);
        IEnumerable<SearchSetFieldsGroup> GetAllFieldsGroups();
        SearchSetFieldsGroup GetGroup(string groupName);
    }
}
