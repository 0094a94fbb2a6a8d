/*
 * Forwards the viewer's requests to the scene that the view hands over through
 * SetSceneInteraction. Until then almost every call does nothing, because each goes through the
 * null-conditional _scene or UpdateScene. Scene edits are batched in an IUpdateScene taken from
 * UpdateScene and disposed by a using block, so many edits, such as every mesh of a selection,
 * share one update. The class also keeps its own record of clip planes and their selection, the
 * render settings, remark touch points and the toggle state of the clip and model part move modes,
 * which the toggle handlers keep from overlapping. The scene reports back through the feedback
 * members (clip plane added, objects loaded, errors, traces), and UI work is passed to the
 * dispatcher through RunOnUIThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using log4net;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree;
using Welletec.Pilot.BimViewer.Viewer.RealView;
using Welletec.Pilot.BimViewer.Viewer.Remarks;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters;
using Welletec.Pilot.BimViewer.Viewer.RenderView.Adapters;
using Welletec.Pilot.BimViewer.Viewer.RenderView.Options;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Themes;
using Welletec.Prism.Commands;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    /// <summary>
    /// View model of the render view: holds the scene the view hands it and forwards the viewer's
    /// requests to it; the scene reports back through ISceneFeedback. It is the scene interaction and
    /// the screenshot source the remarks and the viewpoints service are handed.
    /// </summary>
    public partial class RenderViewerViewModel : PropertyChangedBase, IRenderViewerViewModel, ISceneFeedback, IRenderInteraction, IScreenShotSource
    {
        /// <summary>
        /// One logger for the class; it receives the scene's reports and any exception that
        /// ExceptionListener does not handle.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RenderViewerViewModel));

        private readonly IMainViewModel _mainViewModel;
        /// <summary>
        /// Ids of the clip planes marked selected; InvertSelectedClipPlaneCommand acts on them, and
        /// RemoveClipPlane and ClearClipPlanes keep the set in step with _clipPlanes.
        /// </summary>
        private readonly HashSet<uint> _selectedClipPlanes = new HashSet<uint>();
        /// <summary>
        /// Ids of the planes reported as added; GetClipPlanes reads their data back from the scene
        /// by these ids.
        /// </summary>
        private readonly HashSet<uint> _clipPlanes = new HashSet<uint>();
        /// <summary>
        /// May be null; the palette getter then gives 0 and the palette setter does nothing.
        /// </summary>
        private SerializableRenderSettings _settings;
        private IScene _scene;
        /// <summary>
        /// Starts true; the ShowRemarks setter pushes each change to the scene's remark touch
        /// points.
        /// </summary>
        private bool _showRemarks = true;

        public RenderViewerViewModel(IMainViewModel mainViewModel, IObjectsTree objectsTree, IRemarksController remarksController,
            IContextThreadDispatcher dispatcher, IExceptionListener exceptionListener, SerializableRenderSettings settings, ThemeNames theme)
        {
            _mainViewModel = mainViewModel;
            ObjectsTree = objectsTree;
            RemarksController = remarksController;
            Dispatcher = dispatcher;
            ExceptionListener = exceptionListener;
            _settings = settings;
            Theme = theme;
            // The popups controller is created here and lives as long as the view model.
            PopupsController = new RenderPopupsController(mainViewModel, dispatcher);
            // Each clip toggle is handed the other one, so checking either of them unchecks the
            // other.
            ToggleAddClipPlaneModeCommand = new ToggleDelegateCommand(c => OnAddClipModeChanged(c, ToggleAddClipBoxCommand));
            ToggleAddClipBoxCommand = new ToggleDelegateCommand(c => OnAddClipModeChanged(c, ToggleAddClipPlaneModeCommand));
            // The three move toggles share SetMoveModelPartType and differ only in the move type
            // passed to the scene.
            ToggleTranslateModelPartCommand = new ToggleDelegateCommand(c => SetMoveModelPartType(c, MoveModelPartType.Translate));
            ToggleRotateModelPartCommand = new ToggleDelegateCommand(c => SetMoveModelPartType(c, MoveModelPartType.Rotate));
            ToggleAlignModelPartCommand = new ToggleDelegateCommand(c => SetMoveModelPartType(c, MoveModelPartType.Align));
            InvertSelectedClipPlaneCommand = new DelegateCommand(InvertSelectedClipPlane);
            CopyMeasureCoordinatesCommand = new DelegateCommand(CopyMeasureCoordinates);
        }

        public event EventHandler DisplaySettingsChanged;

        public event EventHandler PointCloudBoundsChanged;

        /// <summary>
        /// Null until the view has set the scene.
        /// </summary>
        public RenderViewerController Controller => _scene?.Controller;

        public IContextThreadDispatcher Dispatcher { get; }

        public IExceptionListener ExceptionListener { get; }

        public ThemeNames Theme { get; }

        public IObjectsTree ObjectsTree { get; set; }

        public IRemarksController RemarksController { get; }

        public RenderPopupsController PopupsController { get; }

        public IRealViewSceneObjectsListener RealViewSceneObjectsListener { get; set; }

        /// <summary>
        /// The main view's commands and selection, which the render view's context menu offers.
        /// </summary>
        public IMainCommandSource MainCommandSource { get; set; }

        public ICommand InvertSelectedClipPlaneCommand { get; }

        public ICommand CopyMeasureCoordinatesCommand { get; }

        /// <summary>
        /// Remark id to the touch point that shows it in the scene.
        /// </summary>
        public Dictionary<Guid, uint> RemarkIds { get; } = new Dictionary<Guid, uint>();

        public IToggleDelegateCommand ToggleAddClipPlaneModeCommand { get; }

        public IToggleDelegateCommand ToggleAddClipBoxCommand { get; }

        public IToggleDelegateCommand ToggleTranslateModelPartCommand { get; }

        public IToggleDelegateCommand ToggleRotateModelPartCommand { get; }

        public IToggleDelegateCommand ToggleAlignModelPartCommand { get; }

        /// <summary>
        /// The remark type command that is checked, if any: a click in the scene then places a
        /// remark of its type.
        /// </summary>
        public INewRemarkToggleDelegateCommand CheckedToggleAddPointRemarkModeCommand { get; set; }

        /// <summary>
        /// Guid.Empty when no part is being moved; CancelMoveModelPart puts it back to that.
        /// </summary>
        public Guid MovingModelPartId { get; set; }

        public int NumClipBoxesSelected { get; set; }

        public bool ShowRemarks
        {
            get => _showRemarks;
            set
            {
                // Setting the same value returns early, so the scene is not updated and no change
                // is raised.
                if (_showRemarks == value)
                    return;
                _showRemarks = value;
                // UpdateScene gives null without a scene, hence the null-conditional call;
                // disposing the batch ends the update.
                using (var updateScene = UpdateScene(false))
                    updateScene?.SetTouchPointsVisibility(TouchPointType.Remark, value);
                NotifyOfPropertyChange(nameof(ShowRemarks));
            }
        }

        /// <summary>
        /// Called by the view once it is the data context's scene.
        /// </summary>
        public void SetSceneInteraction(IScene scene)
        {
            // Only the reference is stored; the clip plane sets and RemarkIds kept here are left
            // as they are.
            _scene = scene;
        }

        /// <summary>
        /// forceUpdate is passed to the scene unchanged; without a scene this returns null, so
        /// every caller must allow for null.
        /// </summary>
        public IUpdateScene UpdateScene(bool forceUpdate) => _scene?.Update(forceUpdate);

        public void SetTabId(Guid tabId, Guid activeTabId) => _scene?.SetTabId(tabId, activeTabId);

        public void SetIsActive(bool isActive, Guid activeTabId) => _scene?.SetIsActive(isActive, activeTabId);

        public void OnUndocked(IntPtr handle) => _scene?.OnUndocked(handle);

        public void OnDocked() => _scene?.OnDocked();

        public SerializableRenderSettings GetSettings() => _settings;

        public void ApplySettings(SerializableRenderSettings settings)
        {
            // Stored even when null, so GetSettings then returns null and the palette accessors
            // fall back.
            _settings = settings;
            if (settings == null)
                return;
            // A forced update, the only call here that passes true; every other member passes
            // false.
            using (var updateScene = UpdateScene(true))
                updateScene?.SetRenderOptions(settings.RenderOptions, settings.MeasurementToolsSettings);
            // Raised after the scene has been given the new options.
            DisplaySettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public int GetPointCloudPaletteIndex(bool isAltitude)
        {
            // Without settings, palette index 0 is reported for both palettes.
            if (_settings == null)
                return 0;
            return isAltitude ? _settings.PointCloudAltitudePaletteIndex : _settings.PointCloudIntensityPaletteIndex;
        }

        public void SetPointCloudPaletteIndex(bool isAltitude, int paletteIndex)
        {
            if (_settings == null)
                return;
            // Only the stored settings object is written; the scene is not told here.
            if (isAltitude)
                _settings.PointCloudAltitudePaletteIndex = paletteIndex;
            else
                _settings.PointCloudIntensityPaletteIndex = paletteIndex;
        }

        public NodeViewBox GetObjectsBBox(bool selectedOnly, bool isAbsolutePosition) => _scene?.GetObjectsBBox(selectedOnly, isAbsolutePosition);

        public CameraPosition GetCameraPosition() => _scene?.GetCurrentCameraPosition();

        public void SetCameraPosition(CameraPosition position)
        {
            using (var updateScene = UpdateScene(false))
                updateScene?.SetCameraPosition(position);
        }

        public void ZoomToFit(IfcNodeId[] ids)
        {
            using (var updateScene = UpdateScene(false))
                updateScene?.ZoomToFit(ids);
        }

        public void UpdateModelPartPlacement(Guid modelPartId, ModelPartPlacement placement)
        {
            _mainViewModel.UpdateModelPartPlacement(modelPartId, placement);
        }

        public void CancelMoveModelPart()
        {
            // All three move toggles are cleared and the scene's move type is set to None, cast to
            // int as the scene takes it.
            ToggleTranslateModelPartCommand.IsChecked = false;
            ToggleRotateModelPartCommand.IsChecked = false;
            ToggleAlignModelPartCommand.IsChecked = false;
            _scene?.MoveModelPartSetType((int)MoveModelPartType.None);
            MovingModelPartId = Guid.Empty;
        }

        private void SetMoveModelPartType(ToggleDelegateCommand command, MoveModelPartType type)
        {
            // Unchecking any move toggle cancels every move mode, not only its own; checking one
            // sets the scene's move type to that one.
            if (!command.IsChecked)
            {
                CancelMoveModelPart();
                return;
            }
            _scene?.MoveModelPartSetType((int)type);
        }

        /// <summary>
        /// While a clip mode is checked, the controller places a clip plane or box at the next click on an element and
        /// unchecks it. The controller hands a click to the model part move, then to the new remark mode, then to the
        /// clip plane mode, so checking a clip mode ends the move, the new remark mode and the other clip mode.
        /// </summary>
        private void OnAddClipModeChanged(ToggleDelegateCommand command, IToggleDelegateCommand other)
        {
            // Unchecking a clip mode does nothing more; only checking one clears the competing
            // modes.
            if (!command.IsChecked)
                return;
            other.IsChecked = false;
            // The move is cancelled only while one of its toggles is checked, so an idle scene is
            // not told to reset its move type.
            if (ToggleTranslateModelPartCommand.IsChecked || ToggleRotateModelPartCommand.IsChecked || ToggleAlignModelPartCommand.IsChecked)
                CancelMoveModelPart();
            if (CheckedToggleAddPointRemarkModeCommand != null)
                CheckedToggleAddPointRemarkModeCommand.IsChecked = false;
        }

        public TouchPointColorSchemeClass GetTouchPointColorByType(IType remarkType) => new TouchPointColorSchemeClass();

        /// <summary>
        /// A click on a touch point that is not a remark's: a custom touch point (AddCustomTouchPoint) runs its click action on the scene.
        /// </summary>
        public bool TryHandleTouchPointClick(uint touchPointId)
        {
            // An unknown id returns false so the caller can handle the click another way; a
            // registered id with a null action still counts as handled.
            if (!_customTouchPoints.TryGetValue(touchPointId, out var onClick))
                return false;
            onClick?.Invoke(_scene);
            return true;
        }

        public void OnClipPlaneAdded(uint clipPlaneId)
        {
            // A new plane becomes the only selected one: for example, with planes 3 and 5
            // selected, adding plane 7 leaves only 7 selected.
            _clipPlanes.Add(clipPlaneId);
            ClearClipPlaneSelected();
            ChangeClipPlaneSelected(clipPlaneId, true);
        }

        public bool IsClipPlaneSelected(uint clipPlaneId) => _selectedClipPlanes.Contains(clipPlaneId);

        public void ChangeClipPlaneSelected(uint clipPlaneId, bool isSelected)
        {
            // The hash set makes selecting or unselecting the same id twice harmless.
            if (isSelected)
                _selectedClipPlanes.Add(clipPlaneId);
            else
                _selectedClipPlanes.Remove(clipPlaneId);
        }

        public void ClearClipPlaneSelected() => _selectedClipPlanes.Clear();

        /// <summary>
        /// The set itself is returned, so callers see later changes to the selection.
        /// </summary>
        public IReadOnlyCollection<uint> GetSelectedClipPlane() => _selectedClipPlanes;

        private void InvertSelectedClipPlane()
        {
            using (var updateScene = UpdateScene(false))
            {
                // All selected planes are inverted in one update batch; without a scene each call
                // in the loop is skipped.
                foreach (var clipPlaneId in _selectedClipPlanes)
                    updateScene?.InvertClipPlane(clipPlaneId);
            }
        }

        /// <summary>
        /// False without a scene.
        /// </summary>
        public bool IsMeasureCoordinatesSelected() => _scene?.MeasurementsHasSelectedTools() ?? false;

        /// <summary>
        /// The selected measurements' text (their coordinates) goes to the clipboard.
        /// </summary>
        private void CopyMeasureCoordinates()
        {
            var text = _scene?.MeasurementsGetSelectedToolsText();
            // Null or empty text leaves the clipboard untouched.
            if (!string.IsNullOrEmpty(text))
                Clipboard.SetText(text);
        }

        /// <summary>
        /// Only the count is stored; no property change is raised.
        /// </summary>
        public void ChangeClipBoxSelected(int numClipBoxesSelected) => NumClipBoxesSelected = numClipBoxesSelected;

        public void ChangeSelectedMeasure(uint toolId, int toolPointId) => _scene?.MeasurementsSelectTool(toolId, toolPointId);

        public void ClearMeasureSelected() => _scene?.MeasurementsClearSelection();

        public uint AddRealViewObject(double originX, double originY, double originZ, double yaw, double pitch)
        {
            // Gives 0 when there is no scene, so a caller reads 0 as no object added.
            using (var updateScene = UpdateScene(false))
                return updateScene?.AddRealViewObject(originX, originY, originZ, yaw, pitch) ?? 0;
        }

        public void SelectRealViewObject(uint objectId, Guid photoId)
        {
            using (var updateScene = UpdateScene(false))
                updateScene?.SelectRealViewObject(objectId, photoId);
        }

        public void DeleteRealViewObject(uint objectId)
        {
            using (var updateScene = UpdateScene(false))
                updateScene?.DeleteRealViewObject(objectId);
        }

        public void ClearRealViewObjects()
        {
            using (var updateScene = UpdateScene(false))
                updateScene?.ClearRealViewObjects();
        }

        /// <summary>
        /// Style colors go through ColorMeshFromStyle and UncolorMeshFromStyle, custom colors
        /// through ColorMesh and UncolorMesh, so the two kinds are set and cleared separately.
        /// </summary>
        public void SetStyleColor(IEnumerable<IfcNodeId> ids, Color color)
        {
            // The loop runs even without a scene; each call is then skipped.
            using (var updateScene = UpdateScene(false))
                foreach (var id in ids)
                    updateScene?.ColorMeshFromStyle(id, color.R, color.G, color.B, color.A);
        }

        public void UnColorStyleObjects(IEnumerable<IfcNodeId> ids)
        {
            using (var updateScene = UpdateScene(false))
                foreach (var id in ids)
                    updateScene?.UncolorMeshFromStyle(id);
        }

        #region IRenderInteraction, IScreenShotSource (passed on to the scene)

        /// <summary>
        /// Null when there is no scene.
        /// </summary>
        public System.Drawing.Bitmap MakeScreenShot(int width, int height, bool transparentColor = false,
            ScreenshotOptions screenshotOptions = null, RenderOptions renderOptions = null)
            => _scene?.MakeScreenShot(width, height, transparentColor, screenshotOptions, renderOptions);

        public System.Drawing.Bitmap GetScreenShot(ScreenshotOptions options, string screenShotPath, int width, int height)
        {
            // The capturer is given this view model as its screenshot source and is disposed after
            // Capture returns.
            using (var capturer = new ScreenShotCapturer(this, ScreenShotOutputType.Png))
                return capturer.Capture(screenShotPath, options, width, height);
        }

        public void CleanSingleMesh()
        {
            using (var updateScene = UpdateScene(false))
                updateScene?.CleanSingleMesh();
        }

        public void SetCustomColor(IEnumerable<IfcNodeId> ids, Color color)
        {
            using (var updateScene = UpdateScene(false))
                foreach (var id in ids)
                    updateScene?.ColorMesh(id, color.R, color.G, color.B, color.A);
        }

        public void ClearColors(IEnumerable<IfcNodeId> ids)
        {
            using (var updateScene = UpdateScene(false))
                foreach (var id in ids)
                    updateScene?.UncolorMesh(id);
        }

        /// <summary>
        /// Clears only the style colors; custom colors set by SetCustomColor stay.
        /// </summary>
        public void ClearStyleColors(IEnumerable<IfcNodeId> ids) => UnColorStyleObjects(ids);

        /// <summary>
        /// The scene's controller reports the plane back through OnClipPlaneAdded.
        /// </summary>
        public uint AddClipPlane(ClipPlane clipPlane)
        {
            // Gives 0 when there is no scene.
            using (var updateScene = UpdateScene(false))
                return updateScene?.AddClipPlane(clipPlane) ?? 0;
        }

        public uint AddClipBox(ClipBoxData clipBox)
        {
            using (var updateScene = UpdateScene(false))
                return updateScene?.AddClipBox(clipBox) ?? 0;
        }

        public void InvertClipPlane(uint clipPlaneId)
        {
            using (var updateScene = UpdateScene(false))
                updateScene?.InvertClipPlane(clipPlaneId);
        }

        public void RemoveClipPlane(uint clipPlaneId)
        {
            // The plane is dropped from the local sets before the scene deletes it, so
            // GetClipPlanes and the selection stop listing it even without a scene.
            _clipPlanes.Remove(clipPlaneId);
            _selectedClipPlanes.Remove(clipPlaneId);
            using (var updateScene = UpdateScene(false))
                updateScene?.DeleteClipPlane(clipPlaneId);
        }

        /// <summary>
        /// The planes added to the scene that it still knows.
        /// </summary>
        public IDictionary<uint, ClipPlane> GetClipPlanes()
        {
            // Ids whose plane the scene no longer returns are dropped: ids 1 and 2 with only plane
            // 1 known give a one-entry dictionary, and with no scene the result is empty.
            return _clipPlanes.Select(id => (id, plane: _scene?.GetClipPlaneData(id))).Where(x => x.plane != null)
                .ToDictionary(x => x.id, x => x.plane);
        }

        public void ClearClipPlanes()
        {
            // The local sets are cleared first, then the scene's planes.
            _clipPlanes.Clear();
            ClearClipPlaneSelected();
            using (var updateScene = UpdateScene(false))
                updateScene?.ClearClipPlanes();
        }

        public void ClearClipBoxes()
        {
            using (var updateScene = UpdateScene(false))
                updateScene?.ClearClipBoxes();
        }

        /// <summary>
        /// Gives an empty list rather than null when there is no scene, so callers can always
        /// enumerate.
        /// </summary>
        public IEnumerable<ClipBoxData> GetClipBoxesData() => _scene?.GetClipBoxesData() ?? new List<ClipBoxData>();

        public void ZoomToFit(IEnumerable<IfcNodeId> nodes, bool force)
        {
            // Turned into an array because the scene takes one; force is passed on unchanged.
            using (var updateScene = UpdateScene(false))
                updateScene?.ZoomToFit(nodes.ToArray(), force);
        }

        public void ZoomToFitMesh(Point3dfm min, Point3dfm max)
        {
            using (var updateScene = UpdateScene(false))
                updateScene?.ZoomToFitMesh(min, max);
        }

        /// <summary>
        /// A remark's touch point (RemarkIds) is selected; false when the remark has none in the scene.
        /// </summary>
        public bool SelectTouchPoint(Guid remarkId, IfcNodeId nodeId)
        {
            // A remark with no touch point returns false and leaves the scene alone; a known
            // remark returns true even when there is no scene.
            if (!RemarkIds.TryGetValue(remarkId, out var touchPointId))
                return false;
            using (var updateScene = UpdateScene(false))
                updateScene?.SelectTouchPoint(touchPointId, false, nodeId);
            return true;
        }

        public void UnselectTouchPoint(IfcNodeId id)
        {
            using (var updateScene = UpdateScene(false))
                updateScene?.UnselectTouchPoint();
        }

        #endregion

        public void UpdateObjectsVisibility(IReadOnlyCollection<IfcNodeId> nodes, bool visibility)
        {
            using (var updateScene = UpdateScene(false))
                foreach (var id in nodes)
                    updateScene?.SetMeshVisibility(id, visibility);
        }

        public void UpdateObjectsDimState(IReadOnlyCollection<IfcNodeId> nodes, bool dim)
        {
            using (var updateScene = UpdateScene(false))
                foreach (var id in nodes)
                    updateScene?.SetDisplayMode(id, dim ? DisplayMode.Transparent : DisplayMode.FacesAndEdges);
        }

        public void UpdateObjectsSelection(IReadOnlyCollection<IfcNodeId> nodesToSelect, IReadOnlyCollection<IfcNodeId> nodesToUnselect)
        {
            using (var updateScene = UpdateScene(false))
            {
                // Without a scene nothing is changed or reported.
                if (updateScene == null)
                    return;
                // Nodes are unselected before the new ones are selected, so a node in both lists
                // ends up selected.
                foreach (var id in nodesToUnselect)
                    updateScene.SetMeshSelection(id, false);
                foreach (var id in nodesToSelect)
                    updateScene.SetMeshSelection(id, true);
                // The scene is told once, after all changes, whether anything was selected.
                updateScene.OnMeshesSelectionComplete(nodesToSelect.Count > 0);
            }
        }

        public void UpdateObjectsColor(IReadOnlyCollection<IfcNode> addedNodes, IReadOnlyCollection<IfcNode> deletedNodes, IReadOnlyCollection<IfcNode> modifiedNodes, bool dim)
        {
            // Dimmed meshes get alpha 64 of 255, about a quarter opaque; otherwise they are fully
            // opaque.
            var alpha = (byte)(dim ? 64 : 255);
            using (var updateScene = UpdateScene(false))
            {
                if (updateScene == null)
                    return;
                // Added, deleted and modified nodes each get a fixed RGB color of their own; a
                // node in several lists keeps the last one applied, so modified wins over deleted
                // and deleted over added.
                foreach (var node in addedNodes)
                    updateScene.ColorMesh(node.Id(), 0, 176, 80, alpha);
                foreach (var node in deletedNodes)
                    updateScene.ColorMesh(node.Id(), 255, 0, 0, alpha);
                foreach (var node in modifiedNodes)
                    updateScene.ColorMesh(node.Id(), 0, 112, 192, alpha);
            }
        }

        public void OnObjectsLoaded()
        {
            // Passed through RunOnUIThread, so handlers run on the dispatcher when there is one.
            RunOnUIThread(() => PointCloudBoundsChanged?.Invoke(this, EventArgs.Empty));
        }

        public void ReportException(Exception ex)
        {
            // When there is no listener or it returns anything but true, the exception is logged
            // instead.
            if (ExceptionListener?.HandleError(ex) != true)
                _logger.Error(ex);
        }

        public void ReportTrace(Dictionary<string, string> telemetry, bool logOnly)
        {
            // Every telemetry entry is logged at debug level; logOnly keeps it from reaching the
            // popups.
            foreach (var item in telemetry)
                _logger.Debug($"{item.Key}: {item.Value}");
            if (!logOnly)
                RunOnUIThread(() => PopupsController.UpdateTelemetry(telemetry));
        }

        public void ReportWarning(string message) => _logger.Warn(message);

        public void ReportError(string message) => _logger.Error(message);

        public void ReportInfo(string message) => _logger.Info(message);

        public void RunOnUIThread(Action action)
        {
            // Without a dispatcher the action runs at once on the caller's thread; with one it is
            // queued by BeginInvoke and runs later.
            if (Dispatcher == null)
                action();
            else
                Dispatcher.BeginInvoke(action);
        }
    }
}
