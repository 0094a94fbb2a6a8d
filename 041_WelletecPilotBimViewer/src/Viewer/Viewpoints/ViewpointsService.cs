/*
 * Saves and restores views of a 3D scene as repository objects that sit under a parent object.
 * Every public method that writes first checks the current person's access. It then gets an object
 * builder from the modifier and queues attribute and file changes on it. Each part of the view
 * (camera, node visibility, screenshot, clip planes and boxes, loaded model parts) is written,
 * removed or left alone, and one Apply call commits the result. Navigation reads the stored parts
 * back and pushes them into the render interaction and the visibility state owner.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Serialization;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;

namespace Welletec.Pilot.BimViewer.Viewer.Viewpoints
{
    /// <summary>
    /// CreateById and EditById return a builder whose changes stay queued until _modifier.Apply
    /// runs, so each public write method builds all its changes first and applies them once at the
    /// end.
    /// </summary>
    public class ViewpointsService : IViewpointsService
    {
        private readonly IObjectsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IObjectModifier _modifier;
        private readonly IScreenShotSource _screenShotSource;
        private readonly INodesVisibilityStateOwner _nodesVisibilityStateOwner;
        private readonly IRenderInteraction _renderInteraction;
        private readonly IFileProvider _fileProvider;

        /// <summary>
        /// NoChange leaves a stored part untouched. Update rewrites it from the live scene. Delete
        /// removes its attribute and any matching file on the object.
        /// </summary>
        private enum ChangeKind { NoChange = 0, Update = 1, Delete = 2 }

        /// <summary>
        /// Size limit in bytes for serialized state. A 1000-byte state is stored inline in an
        /// attribute, while a 1001-byte state goes into a file on the object.
        /// </summary>
        private const int MAX_STATE_ATTRIBUTE_SIZE = 1000;

        public ViewpointsService(IObjectsRepository repository,
            IContextThreadDispatcher dispatcher,
            IObjectModifier modifier,
            IRenderInteraction renderInteraction,
            IScreenShotSource screenShotSource,
            INodesVisibilityStateOwner nodesVisibilityStateOwner,
            IFileProvider fileProvider)
        {
            _repository = repository;
            _dispatcher = dispatcher;
            _modifier = modifier;
            _renderInteraction = renderInteraction;
            _screenShotSource = screenShotSource;
            _nodesVisibilityStateOwner = nodesVisibilityStateOwner;
            _fileProvider = fileProvider;
        }

        /// <summary>
        /// The type is looked up by name from the repository on each access and is not cached here.
        /// </summary>
        private IType ViewpointType => _repository.GetType("bim_viewPoint");
        private IType ViewpointFolderType => _repository.GetType("bim_viewPointsFolder");

        /// <summary>
        /// Passes a null name, so FillViewpointAttributesWithBuilder never sets the name attribute.
        /// </summary>
        public Guid CreateViewpoint(Guid parentId, bool storeLoadedStates)
        {
            return CreateViewpoint(parentId, null, storeLoadedStates);
        }

        public Guid CreateViewpoint(Guid parentId, string viewpointName, bool storeLoadedStates = false)
        {
            // Without the Create right on the parent, nothing is queued and Guid.Empty is
            // returned, so callers must treat an empty id as failure.
            if (!HasRightsToCreateViewpoints(parentId))
                return Guid.Empty;

            var id = Guid.NewGuid();
            var builder = _modifier.CreateById(id, parentId, ViewpointType);

            // A new viewpoint captures camera, visibility, screenshot and clip state from the
            // scene as it is, because both reset flags are false. There is no existing object, so
            // a Delete of loaded states only queues attribute removals and finds no files to
            // remove.
            FillViewpointAttributesWithBuilder(builder, null,
                ChangeKind.Update, ChangeKind.Update, ChangeKind.Update, ChangeKind.Update, false, false,
                storeLoadedStates ? ChangeKind.Update : ChangeKind.Delete,
                viewpointName);

            _modifier.Apply();
            return id;
        }

        public Guid CreateViewpointFolder(Guid parentId, string viewpointFolderName)
        {
            if (!HasRightsToCreateViewpoints(parentId))
                return Guid.Empty;

            var id = Guid.NewGuid();
            // A folder only gets a name attribute. Null or empty names are passed through
            // unchecked.
            _modifier.CreateById(id, parentId, ViewpointFolderType).SetAttribute("name", viewpointFolderName);
            _modifier.Apply();
            return id;
        }

        public void EditViewpointFolder(Guid id, string newName)
        {
            // Without the Edit right the call returns silently, with no error.
            if (!HasRightsToEditViewpoint(id))
                return;

            _modifier.EditById(id).SetAttribute("name", newName);
            _modifier.Apply();
        }

        /// <summary>
        /// Refreshes only the parts the stored viewpoint already holds. For example, if properties
        /// is CameraPosition and the viewpoint holds a camera and clip planes, then camera and
        /// screenshot are Update, clip planes stay NoChange, both reset flags become true, and
        /// loaded states become Delete.
        /// </summary>
        public async Task UpdateViewpointAsync(Guid id, ViewpointProperties properties)
        {
            if (!HasRightsToEditViewpoint(id))
                return;

            // The builder is taken before the await. The object read afterwards is used to find
            // existing files to replace or remove.
            var builder = _modifier.EditById(id);
            var existingViewpoint = await RetrieveViewpoint(id);

            var attributeCameraPositionChangeKind = ChangeKind.NoChange;
            var attributeNodesVisibilityChangeKind = ChangeKind.NoChange;
            var attributeScreenShotChangeKind = ChangeKind.NoChange;
            var attributeClipPlanesChangeKind = ChangeKind.NoChange;
            var attributeLoadedStatesChangeKind = ChangeKind.NoChange;
            var resetHiddenNodes = false;
            var clearClipPlanes = false;

            // HasFlag(All) is true only when every bit of All is set in properties. Without a
            // stored camera position, neither the camera nor the screenshot changes here.
            if (properties.HasFlag(ViewpointProperties.All) || properties.HasFlag(ViewpointProperties.CameraPosition))
            {
                if (existingViewpoint.HasCameraPosition())
                {
                    attributeCameraPositionChangeKind = ChangeKind.Update;
                    attributeScreenShotChangeKind = ChangeKind.Update;
                }
            }

            // Only stored clip planes count here; clip boxes alone lead to the else branch.
            if ((properties.HasFlag(ViewpointProperties.All) || properties.HasFlag(ViewpointProperties.ClipPlanes))
                && existingViewpoint.HasClipPlanes())
            {
                attributeClipPlanesChangeKind = ChangeKind.Update;
                if (existingViewpoint.HasImage())
                {
                    attributeScreenShotChangeKind = ChangeKind.Update;
                }
            }
            else
            {
                // This branch runs when clip planes were not requested or are not stored. The flag
                // takes effect only if the screenshot is updated, where it clears the live clip
                // planes and boxes before capture.
                clearClipPlanes = true;
            }

            if ((properties.HasFlag(ViewpointProperties.All) || properties.HasFlag(ViewpointProperties.HiddenNodes))
                && existingViewpoint.HasNodesVisibilityStates())
            {
                attributeNodesVisibilityChangeKind = ChangeKind.Update;
                if (existingViewpoint.HasImage())
                {
                    attributeScreenShotChangeKind = ChangeKind.Update;
                }
            }
            else
            {
                // Like clearClipPlanes, this only takes effect if the screenshot is updated. It
                // resets hidden nodes in the live scene before the capture.
                resetHiddenNodes = true;
            }

            // Loaded states are never left unchanged: they are either rewritten from the scene or
            // removed along with their file.
            if (properties.HasFlag(ViewpointProperties.All) || properties.HasFlag(ViewpointProperties.LoadedStates))
            {
                attributeLoadedStatesChangeKind = ChangeKind.Update;
            }
            else
            {
                attributeLoadedStatesChangeKind = ChangeKind.Delete;
            }

            FillViewpointAttributesWithBuilder(
                builder,
                existingViewpoint,
                attributeCameraPositionChangeKind,
                attributeNodesVisibilityChangeKind,
                attributeScreenShotChangeKind,
                attributeClipPlanesChangeKind,
                resetHiddenNodes,
                clearClipPlanes,
                attributeLoadedStatesChangeKind);

            _modifier.Apply();
        }

        /// <summary>
        /// Keeps the current name by passing null as the new name.
        /// </summary>
        public async Task EditViewpointAsync(Guid id, ViewpointProperties properties)
        {
            await EditViewpointAsync(id, properties, null);
        }

        /// <summary>
        /// Unlike UpdateViewpointAsync, requested parts are always taken from the live scene, even
        /// if the viewpoint did not store them before. Parts not requested are deleted where
        /// present.
        /// </summary>
        public async Task EditViewpointAsync(Guid id, ViewpointProperties properties, string newName)
        {
            if (!HasRightsToEditViewpoint(id))
                return;

            var builder = _modifier.EditById(id);
            var existingViewpoint = await RetrieveViewpoint(id);

            var attributeCameraPositionChangeKind = ChangeKind.NoChange;
            var attributeNodesVisibilityChangeKind = ChangeKind.NoChange;
            var attributeScreenShotChangeKind = ChangeKind.NoChange;
            var attributeClipPlanesChangeKind = ChangeKind.NoChange;
            var attributeLoadedStatesChangeKind = ChangeKind.NoChange;
            var resetHiddenNodes = false;
            var clearClipPlanes = false;

            if (properties.HasFlag(ViewpointProperties.All) || properties.HasFlag(ViewpointProperties.CameraPosition))
            {
                attributeCameraPositionChangeKind = ChangeKind.Update;
                attributeScreenShotChangeKind = ChangeKind.Update;
            }
            else
            {
                // The camera and the image are removed independently, and only when stored. A
                // viewpoint without them queues no removal.
                if (existingViewpoint.HasCameraPosition())
                {
                    attributeCameraPositionChangeKind = ChangeKind.Delete;
                }
                if (existingViewpoint.HasImage())
                {
                    attributeScreenShotChangeKind = ChangeKind.Delete;
                }
            }

            // This writes both clip planes and clip boxes from the current scene.
            if (properties.HasFlag(ViewpointProperties.All) || properties.HasFlag(ViewpointProperties.ClipPlanes))
            {
                attributeClipPlanesChangeKind = ChangeKind.Update;
            }
            else if (existingViewpoint.HasClipPlanes() || existingViewpoint.HasClipBoxes())
            {
                clearClipPlanes = true;
                attributeClipPlanesChangeKind = ChangeKind.Delete;
                // HasFlag with the combined value needs every bit of All and of CameraPosition to
                // be set, which is a narrower test than the OR tests used above.
                if (properties.HasFlag(ViewpointProperties.All | ViewpointProperties.CameraPosition))
                {
                    attributeScreenShotChangeKind = ChangeKind.Update;
                }
            }

            if (properties.HasFlag(ViewpointProperties.All) || properties.HasFlag(ViewpointProperties.HiddenNodes))
            {
                attributeNodesVisibilityChangeKind = ChangeKind.Update;
                // The same combined-flag test decides whether a visibility update also refreshes
                // the screenshot.
                if (properties.HasFlag(ViewpointProperties.All | ViewpointProperties.CameraPosition))
                {
                    attributeScreenShotChangeKind = ChangeKind.Update;
                }
            }
            else if (existingViewpoint.HasNodesVisibilityStates())
            {
                // Hidden nodes are reset in the live scene only when the screenshot is also
                // updated in this call.
                resetHiddenNodes = true;
                attributeNodesVisibilityChangeKind = ChangeKind.Delete;
                if (properties.HasFlag(ViewpointProperties.All | ViewpointProperties.CameraPosition))
                {
                    attributeScreenShotChangeKind = ChangeKind.Update;
                }
            }

            if (properties.HasFlag(ViewpointProperties.All) || properties.HasFlag(ViewpointProperties.LoadedStates))
            {
                attributeLoadedStatesChangeKind = ChangeKind.Update;
            }
            else
            {
                attributeLoadedStatesChangeKind = ChangeKind.Delete;
            }

            // The new name is written last, after all other attribute changes are queued.
            FillViewpointAttributesWithBuilder(
                builder,
                existingViewpoint,
                attributeCameraPositionChangeKind,
                attributeNodesVisibilityChangeKind,
                attributeScreenShotChangeKind,
                attributeClipPlanesChangeKind,
                resetHiddenNodes,
                clearClipPlanes,
                attributeLoadedStatesChangeKind,
                newName);

            _modifier.Apply();
        }

        /// <summary>
        /// Works all-or-nothing: the Edit right is needed on every id, and the Create right on
        /// every viewpoint's parent. If any check fails, nothing is deleted.
        /// </summary>
        public async Task DeleteViewpointsAsync(List<Guid> ids)
        {
            if (ids.Any(x => !HasRightsToEditViewpoint(x)))
                return;

            var idsToDelete = new List<Guid>();
            foreach (var id in ids)
            {
                var existingViewpoint = await RetrieveViewpoint(id);
                // Returning here skips Apply. No deletions have been queued yet in this call.
                if (!HasRightsToCreateViewpoints(existingViewpoint.ParentId))
                    return;
                // The id is taken from the retrieved object rather than the input list.
                idsToDelete.Add(existingViewpoint.Id);
            }

            // Deletions are queued only after every check has passed, so one Apply removes them
            // all together.
            foreach (var deleteId in idsToDelete)
                _modifier.DeleteById(deleteId);

            _modifier.Apply();
        }

        public async Task<IEnumerable<IViewpointItem>> GetViewpointsForParentAsync(IDataObject parent)
        {
            // TypesByChildren maps child id to type id. Only viewpoint children are kept, so
            // folders and other children are skipped.
            var viewpointIds = parent.TypesByChildren.Where(x => x.Value == ViewpointType.Id).Select(x => x.Key).ToList();
            if (!viewpointIds.Any())
                return Enumerable.Empty<IViewpointItem>();

            var viewpoints = new List<IViewpointItem>();
            // Objects are fetched in one call through the dispatcher, and items follow the order
            // the repository returns.
            var viewpointObjects = await _repository.GetObjectsAsync(viewpointIds.ToArray(), _dispatcher);
            foreach (var viewpoint in viewpointObjects)
            {
                // Each item holds a reference to this service.
                var viewpointItem = new ViewpointItem(viewpoint, this);
                viewpoints.Add(viewpointItem);
            }

            return viewpoints;
        }

        /// <summary>
        /// Same as NavigateToAndSelectViewpointAsync; no separate navigation-only path exists here.
        /// </summary>
        public async Task NavigateToViewpointAsync(Guid id)
        {
            await NavigateToAndSelectViewpointAsync(id);
        }

        public async Task NavigateToAndSelectViewpointAsync(Guid id)
        {
            // An empty id is ignored and the scene is left as it is.
            if (id == Guid.Empty)
                return;

            // All stored parts are read before any change to the scene.
            var viewpoint = await RetrieveViewpoint(id);

            var cameraPosition = viewpoint.GetCameraPositionFromAttributes();

            var nodesVisibility = GetNodesVisibilityStates(viewpoint);

            var clipPlanes = viewpoint.GetClipPlanesFromAttributes();

            var modelPartsStates = GetModelPartsStates(viewpoint);

            // Without a stored camera position, the current camera stays where it is.
            if (cameraPosition != null)
                _renderInteraction.SetCameraPosition(cameraPosition);

            // Clip planes and boxes are cleared even when the viewpoint stores none, so the scene
            // then ends up unclipped.
            _renderInteraction.ClearClipPlanes();

            clipPlanes?.ForEach(x =>
            {
                _renderInteraction.AddClipPlane(x);
            });

            _renderInteraction.ClearClipBoxes();

            var clipBoxesData = viewpoint.GetClipBoxesFromAttributes();
            if (clipBoxesData != null && clipBoxesData.Any())
                clipBoxesData.ForEach(x => _renderInteraction.AddClipBox(x));

            // Loaded model-part states are awaited first, so node visibility is applied only after
            // that change finishes.
            if (modelPartsStates != null)
                await _nodesVisibilityStateOwner.SetModelPartsStates(modelPartsStates);

            if (nodesVisibility != null)
                _nodesVisibilityStateOwner.SetNodesVisibility(nodesVisibility);
        }

        public List<ModelPartNodesVisibilityState> GetNodesVisibilityStates(IDataObject viewpoint)
        {
            // Reading is delegated to an extension that gets the file provider, since the write
            // side may store this state in a file instead of an attribute.
            return viewpoint.GetNodesVisibilityStates(_fileProvider);
        }

        public List<(Guid, bool)> GetModelPartsStates(IDataObject viewpoint)
        {
            return viewpoint.GetModelPartsStates(_fileProvider);
        }

        public Bitmap GetScreenshot(IDataObject viewpoint)
        {
            return viewpoint.GetScreenshot(_fileProvider);
        }

        public byte[] GetScreenshotData(IDataObject viewpoint)
        {
            return viewpoint.GetScreenshotData(_fileProvider);
        }

        public bool HasRightsToEditViewpoint(Guid id)
        {
            // Checks the Edit flag on the object itself for the current person. Other flags in the
            // access level do not count.
            var accessLevel = _repository.GetCurrentAccess(id, _repository.GetCurrentPerson().Id);
            return accessLevel.HasFlag(AccessLevel.Edit);
        }

        public bool HasRightsToCreateViewpoints(Guid parentId)
        {
            // Checks the Create flag on the parent, not on the viewpoint.
            var accessLevel = _repository.GetCurrentAccess(parentId, _repository.GetCurrentPerson().Id);
            return accessLevel.HasFlag(AccessLevel.Create);
        }

        private async Task<IDataObject> RetrieveViewpoint(Guid id)
        {
            // Reads through the context dispatcher, the same way as the batch read in
            // GetViewpointsForParentAsync.
            return await _repository.GetObjectAsync(id, _dispatcher);
        }

        /// <summary>
        /// Parts are processed in a fixed order. Camera and node visibility are read from the scene
        /// before the screenshot branch may reset hidden nodes or clear clipping. Clip state and
        /// loaded states are read after that branch, so they see any changes it made.
        /// </summary>
        private void FillViewpointAttributesWithBuilder(IObjectBuilder builder, IDataObject existingViewpoint,
            ChangeKind cameraPositionChangeKind, ChangeKind nodesVisibilityChangeKind, ChangeKind screenShotChangeKind,
            ChangeKind clipPlanesChangeKind, bool resetHiddenNodes, bool clearClipPlanes, ChangeKind loadedStatesChangeKind, string viewpointName = null)
        {
            switch (cameraPositionChangeKind)
            {
                case ChangeKind.Update:
                    var cameraPosition = GetCurrentCameraPosition();
                    builder.SetAttribute("cameraPosition", cameraPosition);
                    break;
                case ChangeKind.Delete:
                    builder.RemoveAttribute("cameraPosition");
                    break;
            }

            switch (nodesVisibilityChangeKind)
            {
                case ChangeKind.Update:
                    SetNodesVisibilityState(builder, existingViewpoint);
                    break;
                case ChangeKind.Delete:
                    RemoveNodesVisibilityState(builder, existingViewpoint);
                    break;
            }

            switch (screenShotChangeKind)
            {
                case ChangeKind.Update:
                    // These resets change the live scene, not just the stored object. They happen
                    // only when a new screenshot is taken.
                    if (resetHiddenNodes)
                        _nodesVisibilityStateOwner.ResetHiddenNodes();
                    if (clearClipPlanes)
                    {
                        _renderInteraction.ClearClipPlanes();
                        _renderInteraction.ClearClipBoxes();
                    }
                    // If the capture fails, the thumbnail string is null and is still set as the
                    // attribute value.
                    builder.SetAttribute("image", GetCurrentSceneThumbnail());
                    SetFullScreenshot(builder, existingViewpoint);
                    break;
                case ChangeKind.Delete:
                    builder.RemoveAttribute("image");
                    RemoveFullScreenshot(builder, existingViewpoint);
                    break;
            }

            switch (clipPlanesChangeKind)
            {
                case ChangeKind.Update:
                    builder.SetAttribute("clipPlanes", GetCurrentClipPlanes());
                    builder.SetAttribute("clipBoxes", GetCurrentClipBoxes());
                    break;
                case ChangeKind.Delete:
                    builder.RemoveAttribute("clipPlanes");
                    builder.RemoveAttribute("clipBoxes");
                    break;
            }

            switch (loadedStatesChangeKind)
            {
                case ChangeKind.Update:
                    SetModelPartsStates(builder, existingViewpoint);
                    break;
                case ChangeKind.Delete:
                    RemoveModelPartsStates(builder, existingViewpoint);
                    break;
            }

            // Only null skips the name; an empty string is written as is.
            if (viewpointName != null)
            {
                builder.SetAttribute("name", viewpointName);
            }
        }

        private string GetCurrentSceneThumbnail()
        {
            // A 40 by 40 PNG is turned into a string with the byte-array XmlSerializer, so it fits
            // in a string attribute.
            var thumbnailData = GetCurrentSceneScreenShotPng(40, 40);
            return thumbnailData == null ? null : ByteSerializer.Value.SerializeToString(thumbnailData);
        }

        private void SetFullScreenshot(IObjectBuilder builder, IDataObject existingViewpoint)
        {
            // A 1280 by 800 capture. If it fails, the stored screenshot attribute and file are
            // removed so no outdated image remains.
            var screenshotData = GetCurrentSceneScreenShotPng(1280, 800);
            if (screenshotData == null)
            {
                RemoveFullScreenshot(builder, existingViewpoint);
                return;
            }

            // Any screenshot attribute is removed before the full image is written as the
            // screenshot.png file. The existing file is passed in so it can be replaced.
            builder.RemoveAttribute("screenshot");
            AddOrReplaceFile(builder, "screenshot.png", screenshotData, existingViewpoint?.GetScreenshotFile());
        }

        private static void AddOrReplaceFile(IObjectBuilder builder, string fileName, byte[] content, IFile existingFile)
        {
            // One timestamp is used for all three date arguments.
            var now = DateTime.Now;
            builder.AddOrReplaceFile(fileName, new MemoryStream(content), existingFile, now, now, now);
        }

        private static void RemoveFullScreenshot(IObjectBuilder builder, IDataObject existingViewpoint)
        {
            builder.RemoveAttribute("screenshot");
            RemoveFiles(builder, existingViewpoint, "screenshot.png");
        }

        private static void RemoveFiles(IObjectBuilder builder, IDataObject existingViewpoint, string fileName)
        {
            // When there is no existing viewpoint, as on creation, or no file snapshot, nothing is
            // removed.
            var files = existingViewpoint?.ActualFileSnapshot?.Files;
            if (files == null)
                return;

            // Every file with an exactly matching name is removed, so duplicates go too.
            foreach (var file in files.Where(f => f.Name == fileName))
            {
                builder.RemoveFile(file.Id);
            }
        }

        private byte[] GetCurrentSceneScreenShotPng(int x, int y)
        {
            // Axes, panorama points, remarks, measurements and the view cube are turned off for
            // the capture.
            var renderOptions = new RenderOptions { Axes = false };
            var screenshotOptions = new ScreenshotOptions
            {
                isPanoramaPointsVisible = false,
                IsRemarksVisible = false,
                IsMeasureVisible = false,
                IsViewCubeVisible = false
            };
            var image = _screenShotSource.MakeScreenShot(x, y, true, screenshotOptions, renderOptions);
            // A failed capture returns null, and callers treat that as no image.
            if (image == null)
            {
                return null;
            }

            // The image is encoded as PNG into memory, and the bytes are returned.
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        private string GetCurrentCameraPosition()
        {
            var cameraPosition = _renderInteraction.GetCameraPosition();
            return CameraPositionSerializer.Value.SerializeToString(cameraPosition);
        }

        private string GetCurrentClipPlanes()
        {
            var clipPlanes = _renderInteraction.GetClipPlanes();
            // Only the values of the clip plane collection are serialized; its keys are dropped.
            return ClipPlanesSerializer.Value.SerializeToString(clipPlanes.Values.ToList());
        }

        private string GetCurrentClipBoxes()
        {
            var clipBoxes = _renderInteraction.GetClipBoxesData().ToList();
            return ClipBoxesSerializer.Value.SerializeToString(clipBoxes);
        }

        /// <summary>
        /// The XmlSerializer for each type is built once on first use and shared by all instances.
        /// The default Lazy mode makes that first build thread-safe.
        /// </summary>
        private static readonly Lazy<XmlSerializer> ClipBoxesSerializer
            = new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(List<ClipBoxData>)));

        private static readonly Lazy<XmlSerializer> ClipPlanesSerializer
            = new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(List<ClipPlane>)));

        private static readonly Lazy<XmlSerializer> CameraPositionSerializer
            = new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(CameraPosition)));

        private static readonly Lazy<XmlSerializer> ByteSerializer
            = new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(byte[])));

        private void SetNodesVisibilityState(IObjectBuilder builder, IDataObject existingViewpoint)
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                // The owner's current visibility states are serialized into a byte buffer, whose
                // size decides between attribute and file storage.
                ModelPartNodesVisibilityStateSerializer.Serialize(ms, _nodesVisibilityStateOwner.GetNodesVisibilityStates());
                data = ms.ToArray();
            }

            // The legacy attribute, the inline data attribute and the file name for the
            // node-visibility state.
            SetStateData(builder, existingViewpoint, data,
                "nodesVisibility", "nodesVisibilityData", "nodesVisibility.pb");
        }

        private static void RemoveNodesVisibilityState(IObjectBuilder builder, IDataObject existingViewpoint)
        {
            RemoveStateData(builder, existingViewpoint,
                "nodesVisibility", "nodesVisibilityData", "nodesVisibility.pb");
        }

        private void SetModelPartsStates(IObjectBuilder builder, IDataObject existingViewpoint)
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                // The owner's current loaded states are serialized in the same way as the
                // visibility states.
                ModelPartsLoadedStatesSerializer.Serialize(ms, _nodesVisibilityStateOwner.GetModelPartsStates());
                data = ms.ToArray();
            }

            SetStateData(builder, existingViewpoint, data,
                "loadedStates", "loadedStatesData", "loadedStates.pb");
        }

        private static void RemoveModelPartsStates(IObjectBuilder builder, IDataObject existingViewpoint)
        {
            RemoveStateData(builder, existingViewpoint,
                "loadedStates", "loadedStatesData", "loadedStates.pb");
        }

        /// <summary>
        /// The legacy attribute is always removed. Data up to MAX_STATE_ATTRIBUTE_SIZE is stored
        /// inline and any old file is deleted. Larger data clears the inline attribute and writes
        /// the file. For example, a 1500-byte state removes the data attribute and adds or replaces
        /// the .pb file.
        /// </summary>
        private static void SetStateData(IObjectBuilder builder, IDataObject existingViewpoint,
            byte[] data, string legacyAttributeName, string dataAttributeName, string fileName)
        {
            builder.RemoveAttribute(legacyAttributeName);
            if (data.Length <= MAX_STATE_ATTRIBUTE_SIZE)
            {
                builder.SetAttributeAsObject(dataAttributeName, data);
                RemoveFiles(builder, existingViewpoint, fileName);
            }
            else
            {
                builder.RemoveAttribute(dataAttributeName);
                AddOrReplaceFile(builder, fileName, data, existingViewpoint?.GetViewpointFile(fileName));
            }
        }

        /// <summary>
        /// Removes all three storage forms, so no older copy of the state remains in any of them.
        /// </summary>
        private static void RemoveStateData(IObjectBuilder builder, IDataObject existingViewpoint,
            string legacyAttributeName, string dataAttributeName, string fileName)
        {
            builder.RemoveAttribute(legacyAttributeName);
            builder.RemoveAttribute(dataAttributeName);
            RemoveFiles(builder, existingViewpoint, fileName);
        }
    }
}
