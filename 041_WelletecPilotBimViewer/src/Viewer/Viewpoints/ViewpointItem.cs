/*
 * Wraps one stored viewpoint data object as a browser list item. It exposes which parts of the
 * viewer state the viewpoint keeps (camera, clip planes and boxes, hidden nodes, loaded model
 * parts, full screenshot) as flags, and the stored values themselves as lazily loaded properties.
 * The constructor runs Init, which calls Restore to set the flags and then loads the thumbnail
 * bitmap. Update reloads every value from the new Source and drops the screenshot and its preview.
 * The preview is loaded on demand through a command on a worker thread and is loaded only once
 * until Update resets it. GetFileds and SetFields carry the name and flags to and from settings
 * items, matching the bool items by their localized titles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.SDK;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using log4net;
using Welletec.Prism.Commands;
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Viewer.Viewpoints
{
    /// <summary>
    /// Provides view-model for viewpoint item.
    /// </summary>
    public class ViewpointItem : BrowserItem, IViewpointItem
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ViewpointItem));

        private readonly IViewpointsService _viewpointsService;

        /// <summary>
        /// Set by Restore from the source attributes and cached values, and changed by SetFields
        /// from user edits; the list view-model turns them into ViewpointProperties flags when
        /// updating or saving.
        /// </summary>
        private bool _hasStoredNodesVisibility;
        private bool _hasStoredCameraPosition;
        private bool _hasStoredClipPlanes;
        private bool _hasStoredLoadedStates;
        /// <summary>
        /// A null value in these caches means "not yet loaded"; the getters below fill them on
        /// first read.
        /// </summary>
        private List<ModelPartNodesVisibilityState> _nodesVisibilityStates;
        private List<(Guid Id, bool IsExtended)> _modelPartsStates;
        private CameraPosition _cameraPosition;
        private List<ClipPlane> _clipPlanes;
        private List<ClipBoxData> _clipBoxes;
        private Bitmap _image;
        private Bitmap _screenshot;
        private BitmapSource _screenshotPreview;
        private bool _isScreenshotPreviewLoading;
        /// <summary>
        /// Set by the first preview request and cleared only by ResetScreenshotPreview, so after a
        /// success or a failure the command does nothing until Update runs.
        /// </summary>
        private bool _isScreenshotPreviewRequested;
        /// <summary>
        /// Starts true, but Init calls Restore in the constructor, which overwrites it with the
        /// source's screenshot state.
        /// </summary>
        private bool _hasStoredFullScreenshot = true;

        /// <summary>
        /// Inicializes a new instance of the <see cref="ViewpointItem"/> class.
        /// </summary>
        /// <param name="viewpoint">Source pilot viewpoint object.</param>
        /// <param name="viewpointsService"></param>
        public ViewpointItem(IDataObject viewpoint, IViewpointsService viewpointsService, IBrowserCommandSource browserCommandSource = null)
            : base(viewpoint, browserCommandSource)
        {
            _viewpointsService = viewpointsService;

            // The command has no can-execute check; repeated execution is filtered by
            // _isScreenshotPreviewRequested instead.
            LoadScreenshotPreviewCommand = new DelegateCommand(LoadScreenshotPreview);

            // At this point every cache field is still null, so Restore derives all flags from the
            // source attributes alone.
            Init();
        }

        /// <summary>
        /// Contains information about need to hide nodes parts.
        /// </summary>
        public bool HasStoredNodesVisibility
        {
            get => _hasStoredNodesVisibility;
            set
            {
                _hasStoredNodesVisibility = value;
                NotifyOfPropertyChange(nameof(HasStoredNodesVisibility));
            }
        }

        /// <summary>
        /// Contains information about need to set saved camera position.
        /// </summary>
        public bool HasStoredCameraPosition
        {
            get => _hasStoredCameraPosition;
            set
            {
                _hasStoredCameraPosition = value;
                NotifyOfPropertyChange(nameof(HasStoredCameraPosition));
            }
        }

        /// <summary>
        /// Contains information about need to set clip planes.
        /// </summary>
        public bool HasStoredClipPlanes
        {
            get => _hasStoredClipPlanes;
            set
            {
                _hasStoredClipPlanes = value;
                NotifyOfPropertyChange(nameof(HasStoredClipPlanes));
            }
        }

        /// <summary>
        /// Contains information about need to update screenshot.
        /// </summary>
        public bool HasStoredFullScreenshot
        {
            get => _hasStoredFullScreenshot;
            set
            {
                _hasStoredFullScreenshot = value;
                NotifyOfPropertyChange(nameof(HasStoredFullScreenshot));
            }
        }

        /// <summary>
        /// Contains information about need to show only the specific assembly structure.
        /// </summary>
        public bool HasStoredLoadedStates
        {
            get => _hasStoredLoadedStates;
            set
            {
                _hasStoredLoadedStates = value;
                NotifyOfPropertyChange(nameof(HasStoredLoadedStates));
            }
        }

        /// <summary>
        /// Collection of nodes with visibility states specific of model.
        /// </summary>
        public List<ModelPartNodesVisibilityState> NodesVisibilityStates
        {
            // The lazy load writes the field directly and skips the setter, so no change
            // notification is raised. A null result is not cached, so the next read calls the
            // service again.
            get => _nodesVisibilityStates ??= _viewpointsService.GetNodesVisibilityStates(Source);
            private set
            {
                _nodesVisibilityStates = value;
                NotifyOfPropertyChange(nameof(NodesVisibilityStates));
            }
        }

        /// <summary>
        /// Collection of models where bool value identifies IsExtended flag
        /// </summary>
        public List<(Guid, bool)> ModelPartsStates
        {
            get => _modelPartsStates ??= _viewpointsService.GetModelPartsStates(Source);
            private set
            {
                _modelPartsStates = value;
                NotifyOfPropertyChange(nameof(ModelPartsStates));
            }
        }

        /// <summary>
        /// Stored model-view camera position.
        /// </summary>
        public CameraPosition CameraPosition
        {
            // Read from the data object's attributes on first access; Update replaces it through
            // the private setter, which does notify.
            get => _cameraPosition ??= Source.GetCameraPositionFromAttributes();
            private set
            {
                _cameraPosition = value;
                NotifyOfPropertyChange(nameof(CameraPosition));
            }
        }

        /// <summary>
        /// Collection of clip planes.
        /// </summary>
        public List<ClipPlane> ClipPlanes
        {
            get => _clipPlanes ??= Source.GetClipPlanesFromAttributes();
            private set
            {
                _clipPlanes = value;
                NotifyOfPropertyChange(nameof(ClipPlanes));
            }
        }

        /// <summary>
        /// Clip boxes have no flag of their own: Restore counts them under HasStoredClipPlanes.
        /// </summary>
        public List<ClipBoxData> ClipBoxes
        {
            get => _clipBoxes ??= Source.GetClipBoxesFromAttributes();
            private set
            {
                _clipBoxes = value;
                NotifyOfPropertyChange(nameof(ClipBoxes));
            }
        }

        /// <summary>
        /// Bitmap preview image.
        /// </summary>
        public Bitmap Image
        {
            get => _image;
            private set
            {
                _image = value;
                // Raises a change for Thumbnail rather than Image, because Thumbnail is rebuilt
                // from Image on every read.
                NotifyOfPropertyChange(nameof(Thumbnail));
            }
        }

        /// <summary>
        /// Viewer screenshoot.
        /// </summary>
        public Bitmap Screenshot
        {
            get
            {
                // Fetched from the service once and cached; Update sets it to null, so the next
                // read fetches it again.
                _screenshot ??= _viewpointsService.GetScreenshot(Source);
                return _screenshot;
            }
            private set
            {
                _screenshot = value;
                NotifyOfPropertyChange(nameof(Screenshot));
            }
        }

        /// <summary>
        /// Viewer screenshot
        /// </summary>
        public BitmapSource ScreenshotPreview
        {
            get => _screenshotPreview;
            private set
            {
                _screenshotPreview = value;
                NotifyOfPropertyChange(nameof(ScreenshotPreview));
            }
        }

        public bool IsScreenshotPreviewLoading
        {
            get => _isScreenshotPreviewLoading;
            private set
            {
                _isScreenshotPreviewLoading = value;
                NotifyOfPropertyChange(nameof(IsScreenshotPreviewLoading));
            }
        }

        public ICommand LoadScreenshotPreviewCommand { get; }

        /// <summary>
        /// An async void command handler: every exception from the load is caught here, so none
        /// escapes to the caller.
        /// </summary>
        private async void LoadScreenshotPreview()
        {
            if (_isScreenshotPreviewRequested)
                return;

            _isScreenshotPreviewRequested = true;
            IsScreenshotPreviewLoading = true;

            // Captures the current Source so a result that arrives after Update has swapped Source
            // can be recognized and dropped.
            var source = Source;

            try
            {
                // Both fetching the bytes and decoding them run on the thread pool;
                // CreateBitmapSource freezes the image so the UI thread can use it.
                var preview = await Task.Run(() => CreateBitmapSource(_viewpointsService.GetScreenshotData(source)));
                // If Update ran during the load, this result is stale and discarded. Update has
                // already cleared the request flag, so a new request can load the fresh
                // screenshot.
                if (ReferenceEquals(source, Source))
                    ScreenshotPreview = preview;
            }
            catch (Exception ex)
            {
                // After a failure the request flag stays set, so the preview is not retried until
                // Update resets it.
                Logger.Error($"Failed to load screenshot of viewpoint {source.Id}", ex);
            }
            finally
            {
                // Cleared whether the load succeeded, failed or was discarded as stale.
                IsScreenshotPreviewLoading = false;
            }
        }

        /// <summary>
        /// Called only from Update; clearing the flag lets LoadScreenshotPreviewCommand load again
        /// for the new Source.
        /// </summary>
        private void ResetScreenshotPreview()
        {
            _isScreenshotPreviewRequested = false;
            ScreenshotPreview = null;
        }

        private static BitmapSource CreateBitmapSource(byte[] data)
        {
            // Missing data yields a null preview, and because the request flag stays set, it is
            // not retried.
            if (data == null)
                return null;

            using (var stream = new MemoryStream(data))
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                // OnLoad makes EndInit read the whole stream, so the using block can dispose it
                // before return. Freeze is needed because the image is created on a worker thread.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }

        /// <summary>
        /// Thumbnail image from <see cref="Image"/> bitmap.
        /// </summary>
        public BitmapImage Thumbnail
        {
            get
            {
                // Not cached: each read encodes Image to PNG and decodes it into a new
                // BitmapImage.
                if (Image == null)
                    return null;
                using (var memory = new MemoryStream())
                {
                    Image.Save(memory, ImageFormat.Png);
                    // Rewinds after Save has left the position at the end; otherwise the decoder
                    // would read no data.
                    memory.Position = 0;
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = memory;
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    return bitmapImage;
                }
            }
        }

        private void Init()
        {
            // Restore runs first so the flags are set; the Image setter then notifies bound views
            // through Thumbnail.
            Restore();
            Image = Source.GetImageFromAttributes();
        }

        /// <summary>
        /// Restores properties from Pilot object.
        /// </summary>
        public void Restore()
        {
            Name = Source.GetNameFromAttributes();
            // A cached value also keeps the flag true. For example, once CameraPosition has been
            // read and cached, a later Restore reports a camera even if the attribute check alone
            // would not.
            HasStoredCameraPosition = _cameraPosition != null || Source.HasCameraPosition();
            // Only the _clipPlanes cache is checked, but source clip boxes also set this flag.
            HasStoredClipPlanes = _clipPlanes != null || Source.HasClipPlanes() || Source.HasClipBoxes();
            HasStoredNodesVisibility = _nodesVisibilityStates != null || Source.HasNodesVisibilityStates();
            // Unlike the other flags, this one comes only from the source, with no check of the
            // cached screenshot.
            HasStoredFullScreenshot = Source.HasScreenshoot();
            HasStoredLoadedStates = _modelPartsStates != null || Source.HasLoadedStates();
        }

        /// <summary>
        /// Updates this item.
        /// </summary>
        public override bool Update(IDataObject viewpoint)
        {
            // The base result is what Update returns; the reloads below run from Source whether or
            // not the base reported a change.
            var updated = base.Update(viewpoint);
            CameraPosition = Source.GetCameraPositionFromAttributes();
            ClipPlanes = Source.GetClipPlanesFromAttributes();
            ClipBoxes = Source.GetClipBoxesFromAttributes();
            NodesVisibilityStates = _viewpointsService.GetNodesVisibilityStates(Source);
            ModelPartsStates = _viewpointsService.GetModelPartsStates(Source);
            Image = Source.GetImageFromAttributes();
            // Clearing the field makes the next Screenshot read fetch it from the service again.
            Screenshot = null;
            ResetScreenshotPreview();
            return updated;
        }

        /// <summary>
        /// Get item name
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public ViewpointItem Clone()
        {
            // The clone shares Source and the service but none of the cached values; Init
            // recomputes its flags and image from the source attributes.
            return new ViewpointItem(Source, _viewpointsService, BrowserCommandSource);
        }
        /// <summary>
        /// Gets settings fields
        /// </summary>
        public override List<BrowserSettingItemBase> GetFileds()
        {
            var fields = new List<BrowserSettingItemBase>
            {
                new BrowserStringItem(BrowserCommandSource, "AUIDNameText")
                {
                    // The empty title marks this as the name field; SetFields uses that same empty
                    // title to find it.
                    Title = string.Empty,
                    Value = Name,
                },
                new BrowserBoolItem(BrowserCommandSource, "AUIDHiddenSave")
                {
                    Title = Resources.ViewpointHiddenNodes,
                    Value = HasStoredNodesVisibility,
                },
                new BrowserBoolItem(BrowserCommandSource, "AUIDCameraSave")
                {
                    Title = Resources.ViewpointCameraPosition,
                    Value = HasStoredCameraPosition,
                },
                new BrowserBoolItem(BrowserCommandSource, "AUIDClipPlaneSave")
                {
                    Title = Resources.ViewpointClipPlanes,
                    Value = HasStoredClipPlanes,
                },
                new BrowserBoolItem(BrowserCommandSource, "AUIDLoadedStatesSave")
                {
                    Title = Resources.ViewpointLoadedStates,
                    Value = HasStoredLoadedStates,
                },
            };
            // HasStoredFullScreenshot is not offered as a field, so the settings editor never
            // changes it.
            return fields;
        }
        /// <summary>
        /// Sets setting fields
        /// </summary>
        public override void SetFields(List<BrowserSettingItemBase> fields)
        {
            foreach (var field in fields)
            {
                // Fields are matched by Title rather than by position or automation id, so the
                // titles must match the ones GetFileds set; items with unknown titles are ignored.
                if (field is BrowserStringItem stringItem)
                {
                    if (stringItem.Title == string.Empty)
                        Name = stringItem.Value;
                }
                else if (field is BrowserBoolItem boolItem)
                {
                    // Compares against the same localized resource strings used in GetFileds, so
                    // both methods resolve them under the same culture.
                    if (boolItem.Title == Resources.ViewpointHiddenNodes)
                        HasStoredNodesVisibility = boolItem.Value;
                    else if (boolItem is { Title: var title } && title == Resources.ViewpointCameraPosition)
                        HasStoredCameraPosition = boolItem.Value;
                    else if (boolItem is { Title: var title1 } && title1 == Resources.ViewpointClipPlanes)
                        HasStoredClipPlanes = boolItem.Value;
                    else if (boolItem is { Title: var title2 } && title2 == Resources.ViewpointLoadedStates)
                        HasStoredLoadedStates = boolItem.Value;
                }
            }
        }
    }
}
