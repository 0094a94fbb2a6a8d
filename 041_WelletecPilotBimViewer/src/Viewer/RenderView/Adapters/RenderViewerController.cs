/*
 * Turns raw mouse and wheel input from the 3D render view into camera navigation, manipulator
 * dragging, hit-test based selection, and creation of remarks, clip planes and clip boxes. Each
 * handler asks the scene proxy for a hit test and routes the result either to scene calls or to
 * the view model's object tree, remarks and popups controllers. The handlers share the last press
 * point, the last move point, a capture flag, a set of navigation bits and the current touch point
 * selection. OnMouseDown must precede OnMouseMove and OnMouseUp, because moves compute deltas from
 * the stored points and releases test those points for a click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;
using Welletec.Pilot.BimViewer.Viewer.RenderView.Events;
using Welletec.Pilot.BimViewer.Viewer.Remarks;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters;
using RendererCLI;
using Point = System.Windows.Point;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView.Adapters
{
    /// <summary>
    /// Wraps one scene proxy and one view model, both set in the constructor and dropped by
    /// Dispose; most members forward to the proxy and then mirror the new state into the view
    /// model.
    /// </summary>
    public class RenderViewerController
    {
        /// <summary>
        /// Point is a struct, so callers get a copy of the press position and cannot move the
        /// stored one.
        /// </summary>
        public Point LastMouseDown => _lastMouseDown;

        private const bool DEBUG_MODE = false;

        /// <summary>
        /// Updated after every handled drag step so that the next move computes its camera delta
        /// from here rather than from the press point.
        /// </summary>
        private Point _lastMousePos = new Point(0, 0);
        /// <summary>
        /// Press position; releases and double clicks hit-test at this point, and a release at
        /// exactly this point counts as a click.
        /// </summary>
        private Point _lastMouseDown = new Point(0, 0);
        private ISceneControlProxy _sceneControl;
        private RenderViewerViewModel _renderViewerViewModel;
        /// <summary>
        /// Ids of the touch points added through AddTouchPoint; being a set, it keeps each id once.
        /// </summary>
        private readonly HashSet<uint> _touchPoints = new HashSet<uint>();
        /// <summary>
        /// Cleared on leave and after a shown context menu, so that the next drag re-anchors the
        /// stored points instead of jumping from a stale position.
        /// </summary>
        private bool _mouseCaptured = false;

        public RenderViewerController(
            ISceneControlProxy sceneControl,
            RenderViewerViewModel renderViewerViewModel)
        {
            _sceneControl = sceneControl;
            _renderViewerViewModel = renderViewerViewModel;
        }

        public RenderViewerViewModel RenderViewerViewModel => _renderViewerViewModel;

        public HashSet<uint> TouchPoints => _touchPoints;

        public bool GraphicalDebugMode => DEBUG_MODE;

        public bool IsCloudPointGizmoEnabled = false;

        /// <summary>
        /// Id and node of the touch point currently selected in the scene, or null when none is
        /// selected.
        /// </summary>
        protected Tuple<uint, IfcNodeId> _selectedTouchPoint = null;

        /// <summary>
        /// Passed as the clip box id, together with false, when every clip box selection is being
        /// reset.
        /// </summary>
        private const int UNSELECT_CLIP_BOXES = 202020;

        /// <summary>
        /// Despite the name, BeginInvoke only queues the action on the view model's dispatcher and
        /// returns without waiting; when the dispatcher is null the action never runs.
        /// </summary>
        public void RunSync(Action action)
        {
            _renderViewerViewModel.Dispatcher?.BeginInvoke(action);
        }

        /// <summary>
        /// Sends hover coordinates of int.MinValue with no pass-through and clears the capture
        /// flag, so a drag that re-enters starts from a fresh anchor.
        /// </summary>
        public void OnMouseLeave()
        {
            _sceneControl.MouseHover(int.MinValue, int.MinValue, false);
            _mouseCaptured = false;
        }

        /// <summary>
        /// Stores both points before the switch because every branch and the later move and up
        /// handlers read them; each button sets a different navigation bit that OnMouseUp clears.
        /// </summary>
        public void OnMouseDown(int x, int y, MouseButtons button)
        {
            _mouseCaptured = true;
            _lastMouseDown.X = x;
            _lastMouseDown.Y = y;

            _lastMousePos.X = x;
            _lastMousePos.Y = y;

            switch (button)
            {
                case MouseButtons.Left:
                    // Захватить манипулятор, если нажали на него
                    var result = _sceneControl.MousePos(_lastMouseDown);
                    if (result != null)
                    {
                        _sceneControl.SetDraggingManipulate(result.Type);
                    }

                    // Если ничего не подхватили, запускаем вращение
                    if (_sceneControl.GetDraggingManipulate() == MousePosIntersect.ObjectType.None)
                    {
                        _sceneControl.SetMousePointToCamera(x, y);
                        SetNavigationByMouseActive(NavigationFlags.Flight, true);
                    }
                    break;

                case MouseButtons.Middle:
                    // Перед началом панорамирования записать текущую точку для панорамирования
                    _sceneControl.SetMousePointToCamera(x, y);
                    SetNavigationByMouseActive(NavigationFlags.Pan, true);
                    break;

                case MouseButtons.Right:
                    // Перед началом вращения записать текущую точку для вращения
                    _sceneControl.SetMousePointToCamera(x, y);
                    SetNavigationByMouseActive(NavigationFlags.Rotate, true);
                    break;
            }
        }

        /// <summary>
        /// Commits a finished manipulator drag of a model part, resets dragging, handles a click,
        /// may show the context menu, clears the navigation bit for the released button and queues
        /// a redraw.
        /// </summary>
        public void OnMouseUp(int x, int y, MouseButtons button, bool isMouseCapturedByControl)
        {
            // завершение перемещения частей модели
            if ((_sceneControl.MoveModelPartGetType() == (int)MoveModelPart.MoveModelPartType.MODEL_PART_MANIPULATOR) &&
                (_sceneControl.GetDraggingManipulate() == MousePosIntersect.ObjectType.ModelPartArrow) && (_renderViewerViewModel.MovingModelPartId != Guid.Empty))
            {
                var placement = _sceneControl.GetModelPartPlacement(_renderViewerViewModel.MovingModelPartId);
                _renderViewerViewModel.UpdateModelPartPlacement(_renderViewerViewModel.MovingModelPartId, placement);
            }

            _sceneControl.SetDraggingManipulate(MousePosIntersect.ObjectType.None);

            // The hit test uses the press point; for a real click this is the same as the release
            // point.
            var result = _sceneControl.MousePos(_lastMouseDown);
            var delta = new Point(x - _lastMouseDown.X, y - _lastMouseDown.Y);

            // Coordinates are whole numbers, so this is true only for a zero delta: a press at
            // (100,50) and a release at (101,50) give delta.X = 1 and count as a drag.
            bool isClick = Math.Abs(delta.X) < double.Epsilon && Math.Abs(delta.Y) < double.Epsilon;
            bool isRightMouseButtonHandled = true;
            // A right click is handled even when the control did not capture the mouse, while left
            // and middle clicks need the capture.
            if (isClick && (isMouseCapturedByControl || button == MouseButtons.Right))
            {
                isRightMouseButtonHandled = HandleMouseClick(result, button);
            }

            // показываем контекстное меню ПКМ, если:
            // 1) драга не было (например, для измерений) или мышь не захвачена (например, после драга оси вращения)
            // 2) обработка нажатия не запретила показ меню
            if ((isClick || !_mouseCaptured) && button == MouseButtons.Right && isRightMouseButtonHandled)
            {
                ShowRenderContextMenu(result);
            }

            // деактивируем навигацию по ЛКМ и МСК
            if (button == MouseButtons.Left)
                SetNavigationByMouseActive(NavigationFlags.Flight, false);
            if (button == MouseButtons.Middle)
                SetNavigationByMouseActive(NavigationFlags.Pan, false);

            // деактивируем навигацию по ПКМ
            if (button == MouseButtons.Right)
                SetNavigationByMouseActive(NavigationFlags.Rotate, false);

            // Queued on the dispatcher so the redraw happens after the current input handling
            // finishes.
            RunSync(() => { _sceneControl.Draw(); });
        }

        /// <summary>
        /// Zooming is blocked for RealView objects and measurements and while a measurement tool or
        /// a model part move is in progress.
        /// </summary>
        private bool ShouldZoomOnDoubleClick(MousePosIntersect result)
        {
            return result.Type != MousePosIntersect.ObjectType.RealViewObject
                && result.Type != MousePosIntersect.ObjectType.Measurement
                && !_sceneControl.MeasurementsIsInputToolInProgress()
                && _sceneControl.MoveModelPartGetType() == (int) MoveModelPart.MoveModelPartType.MODEL_PART_NONE;
        }

        /// <summary>
        /// Only the left button acts: a RealView object is selected with the camera moved to it,
        /// and other hits zoom unless ShouldZoomOnDoubleClick refuses.
        /// </summary>
        public void OnMouseDoubleClick(int x, int y, MouseButtons button)
        {
            if (button != MouseButtons.Left) return;

            var result = _sceneControl.MousePos(_lastMouseDown);
            if (result == null) return;

            // A RealView hit never also zooms, because ShouldZoomOnDoubleClick rejects that type.
            if (result.Type == MousePosIntersect.ObjectType.RealViewObject)
            {
                SelectRealViewObject(result.Id, false, setCamera: true);
            }

            if (ShouldZoomOnDoubleClick(result))
            {
                if (result.Type == MousePosIntersect.ObjectType.StEntity)
                {
                    // The zoom step grows with hit distance in 500-unit bands, capped at 15: a
                    // distance of 3200 gives floor(6.4) = 6, and a distance of 10000 gives 20,
                    // capped to 15.
                    var absDelta = (int)Math.Min(Math.Floor(result.Distance / 500f), 15);
                    _sceneControl.ZoomCamera(new MouseWheel { MouseX = (int)_lastMouseDown.X, MouseY = (int)_lastMouseDown.Y, Delta = absDelta }, false);
                }
                else
                {
                    _renderViewerViewModel.ZoomToFit(new IfcNodeId[] { result.NodeId });
                }
                
            }
        }

        /// <summary>
        /// The position is saved on every move; when a button is held, the shared pre-check may
        /// consume the move, otherwise the camera or manipulator is moved by the delta from the
        /// last stored point.
        /// </summary>
        public void OnMouseMove(int x, int y, MouseButtons button)
        {
            _sceneControl.SaveMousePos(x, y);

            switch (button)
            {
                // вращение
                case MouseButtons.Left:
                    if (OnMouseMoveWithPressedBtnCommon(x, y))
                    {
                        break;
                    }
                    // A manipulator grabbed in OnMouseDown takes the left drag instead of camera
                    // rotation.
                    if (_sceneControl.GetDraggingManipulate() != MousePosIntersect.ObjectType.None)
                    {
                        _sceneControl.DoDraggingManipulate(_lastMousePos, new Point(x, y));
                    }
                    else
                    {
                        _sceneControl.RotateCamera(_lastMousePos, new Point(x, y), false);
                    }
                    _lastMousePos.X = x;
                    _lastMousePos.Y = y;
                    break;

                // панорамирование
                case MouseButtons.Middle:
                    if (OnMouseMoveWithPressedBtnCommon(x, y))
                    {
                        break;
                    }
                    _sceneControl.MoveCamera(_lastMousePos, new Point(x, y));
                    _lastMousePos.X = x;
                    _lastMousePos.Y = y;
                    break;

                // вращение вокруг точки
                case MouseButtons.Right:
                    if (OnMouseMoveWithPressedBtnCommon(x, y))
                    {
                        break;
                    }
                    _sceneControl.RotateCamera(_lastMousePos, new Point(x, y), true);
                    _lastMousePos.X = x;
                    _lastMousePos.Y = y;
                    break;

                // if none of the button pressed - highlight the touchpoint or clipping plane elements which is under cursor
                default:
                      // While a clip plane or clip box is being placed, hover is done in
                      // pass-through mode.
                      var passThrough = _renderViewerViewModel.ToggleAddClipPlaneModeCommand.IsChecked || _renderViewerViewModel.ToggleAddClipBoxCommand.IsChecked;
                      _sceneControl.MouseHover(x, y, passThrough);
                      break;
            }
        }

        /// <summary>
        /// Returns true when the caller must skip this drag step: a read-only remark popup is
        /// hidden, or capture was lost and the points are re-anchored here. An editing or new
        /// remark popup stays open and only has its placement refreshed.
        /// </summary>
        private bool OnMouseMoveWithPressedBtnCommon(int x, int y)
        {
            var currentOpenedPopup = _renderViewerViewModel.PopupsController.GetOpenedRemarkPopup();
            if (!(currentOpenedPopup is null))
            {
                if ((currentOpenedPopup.IsInEditMode) || (currentOpenedPopup.IsNewRemarkPopup))
                {
                    InvalidateTouchPointPopupPlacement();
                }
                else
                {
                    HideTouchPointPopup();
                    _lastMousePos.X = x;
                    _lastMousePos.Y = y;
                    return true;
                }
            }

            // Re-anchoring both points here makes the first move after a lost capture produce a
            // zero delta; later moves then drag normally.
            if (!_mouseCaptured)
            {
                _lastMousePos.X = x;
                _lastMousePos.Y = y;
                _lastMouseDown.X = x;
                _lastMouseDown.Y = y;
                _mouseCaptured = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles an open remark popup the same way as a drag does, but never consumes the event;
        /// it closes the context menu and zooms, passing true only when Ctrl is the sole modifier.
        /// </summary>
        public void OnMouseWheel(MouseWheel mouseWheel)
        {
            var currentOpenedPopup = _renderViewerViewModel.PopupsController.GetOpenedRemarkPopup();
            if (!(currentOpenedPopup is null))
            {
                if ((currentOpenedPopup.IsInEditMode) || (currentOpenedPopup.IsNewRemarkPopup))
                {
                    InvalidateTouchPointPopupPlacement();
                }
                else
                {
                    HideTouchPointPopup();
                }
            }
            _sceneControl.CloseContextMenu();
            _sceneControl.ZoomCamera(mouseWheel, GetKeyboardModifiers() == ModifierKeys.Control);
        }

        // returns false if right mouse click should not open the context menu
        private bool HandleMouseClick(MousePosIntersect mousePosHitTest, MouseButtons button)
        {
            // An active measurement input or model part move takes the click, and returning false
            // then stops OnMouseUp from opening the right-button menu.
            if (!(mousePosHitTest is null) && _sceneControl.MeasurementsIsInputToolInProgress())
            {
                _sceneControl.MeasurementsTryInputPoint();
                return false;
            }

            if (!(mousePosHitTest is null) && _sceneControl.MoveModelPartGetType() != (int)MoveModelPart.MoveModelPartType.MODEL_PART_NONE)
            {
                HandleMouseClickForMoveModelPart(mousePosHitTest);
                return false;
            }

            // A null hit, meaning empty space, clears every kind of selection; any other hit type
            // that is not listed leaves the selection unchanged.
            switch (mousePosHitTest?.Type)
            {
                case null:
                    UnSelectObjects();
                    UnSelectRemarks();
                    UnSelectClipPlane();
                    UnselectClipBox();
                    UnSelectRealViewObject();
                    UnselectMeasureTools();
                    break;

                case MousePosIntersect.ObjectType.ViewableObject:
                case MousePosIntersect.ObjectType.UnloadedModelPart:
                case MousePosIntersect.ObjectType.StEntity:
                    var objectId = mousePosHitTest.NodeId;
                    // Hits without a node id are ignored, so nothing gets selected or created for
                    // them.
                    if (objectId == IfcNodeId.Empty) break;
                    // The add modes are checked in order: point remark, then clip plane, then clip
                    // box; only the first active one runs, and plain object selection happens only
                    // when none is active.
                    var newRemarkCommand = _renderViewerViewModel.CheckedToggleAddPointRemarkModeCommand;
                    if (!(newRemarkCommand is null))
                    {
                        AddNewRemarkOnMouseClick(mousePosHitTest, objectId, newRemarkCommand);
                        // deselect all
                        if (mousePosHitTest.Type == MousePosIntersect.ObjectType.StEntity)
                        {
                            _renderViewerViewModel.ObjectsTree.ClearSelectedObjectIds();
                        }
                        break;
                    }

                    if (_renderViewerViewModel.ToggleAddClipPlaneModeCommand.IsChecked)
                    {
                        AddNewClipPlaneOnMouseClick(mousePosHitTest);
                        // deselect all
                        if (mousePosHitTest.Type == MousePosIntersect.ObjectType.StEntity)
                        {
                            _renderViewerViewModel.ObjectsTree.ClearSelectedObjectIds();
                        }
                        break;
                    }

                    if (_renderViewerViewModel.ToggleAddClipBoxCommand.IsChecked)
                    {
                        AddNewClipBoxOnMouseClick(mousePosHitTest);
                        // deselect all
                        if (mousePosHitTest.Type == MousePosIntersect.ObjectType.StEntity)
                        {
                            _renderViewerViewModel.ObjectsTree.ClearSelectedObjectIds();
                        }
                        break;
                    }

                    UpdateObjectsSelection(objectId, button, GetKeyboardModifiers() == ModifierKeys.Control);
                    break;

                case MousePosIntersect.ObjectType.TouchPoint:
                    OnTouchPointClick(mousePosHitTest.Id);
                    break;

                case MousePosIntersect.ObjectType.ClipPlane:
                    SelectClipPlane(mousePosHitTest.Id, GetKeyboardModifiers() == ModifierKeys.Control);
                    break;

                case MousePosIntersect.ObjectType.ClipBox:
                    SelectClipBox(mousePosHitTest.Id, GetKeyboardModifiers() == ModifierKeys.Control);
                    break;

                case MousePosIntersect.ObjectType.RealViewObject:
                    SelectRealViewObject(mousePosHitTest.Id, GetKeyboardModifiers() == ModifierKeys.Control);
                    break;

                case MousePosIntersect.ObjectType.Measurement:
                    SelectMeasurementTool(mousePosHitTest.Id, mousePosHitTest.Id2, GetKeyboardModifiers() == ModifierKeys.Control);
                    break;

                case MousePosIntersect.ObjectType.ViewCubeButton:
                    _sceneControl.ClickViewCubeBtn(mousePosHitTest.Id);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Clicks on a move arrow are ignored; otherwise the click either picks the model part to
        /// move or supplies a point to the ongoing move.
        /// </summary>
        private void HandleMouseClickForMoveModelPart(MousePosIntersect mousePosHitTest)
        {
            if (mousePosHitTest.Type == MousePosIntersect.ObjectType.ModelPartArrow)
            {
                return;
            }

            // The clicked node's model part becomes the moving part only when its movement is not
            // locked; a locked part leaves everything unchanged.
            if (_sceneControl.MoveModelPartIsSpecifyingModelPart())
            {
                var modelPartId = mousePosHitTest.NodeId.ModelPartId;
                if (!_sceneControl.GetModelPartMovementLock(modelPartId))
                {
                    _renderViewerViewModel.ObjectsTree.SelectModelPartNode(modelPartId);
                    _sceneControl.MoveModelPartSpecifyModelPart(modelPartId);
                    _renderViewerViewModel.MovingModelPartId = modelPartId;
                }
                return;
            }

            // When the point click completes the move and the mode is not the manipulator, the new
            // placement is stored and the translate, rotate and align toggles are turned off.
            if (_sceneControl.MoveModelPartSpecifyPointClick() && (_sceneControl.MoveModelPartGetType() != (int)MoveModelPart.MoveModelPartType.MODEL_PART_MANIPULATOR))
            {
                var placement = _sceneControl.GetModelPartPlacement(_renderViewerViewModel.MovingModelPartId);
                _renderViewerViewModel.UpdateModelPartPlacement(_renderViewerViewModel.MovingModelPartId, placement);

                _renderViewerViewModel.ToggleTranslateModelPartCommand.IsChecked = false;
                _renderViewerViewModel.ToggleRotateModelPartCommand.IsChecked = false;
                _renderViewerViewModel.ToggleAlignModelPartCommand.IsChecked = false;
            }
        }

        /// <summary>
        /// Selects the clicked object, creates a remark touch point on it and marks it selected,
        /// opens the new-remark popup, then records which touch point belongs to the returned
        /// remark id.
        /// </summary>
        private void AddNewRemarkOnMouseClick(MousePosIntersect mousePosHitTest, IfcNodeId objectId,
            INewRemarkToggleDelegateCommand newRemarkCommand)
        {
            // Runs before the touch point is created, because without Ctrl the selection update
            // clears remark and other selections.
            UpdateObjectsSelection(objectId, MouseButtons.Left, false);
            var point3dfm = mousePosHitTest.NodeRelativePos;
            var touchId = AddTouchPoint(point3dfm,
                _renderViewerViewModel.GetTouchPointColorByType(newRemarkCommand.RemarkType),
                TouchPointType.Remark, objectId);
            // Set before the popup opens, so later selection checks treat this touch point as the
            // current one.
            _selectedTouchPoint = new Tuple<uint, IfcNodeId>(touchId, objectId);
            _sceneControl.SetTouchPointSelection(touchId, true, objectId);

            // add the new remark with the default params and open the editing popup
            var newRemarkId = _renderViewerViewModel.RemarksController.ShowNewRemarkPopup(point3dfm, objectId,
                newRemarkCommand.RemarkType);
            // update remarkIds dictionary
            _renderViewerViewModel.RemarkIds[newRemarkId] = touchId;
        }

        /// <summary>
        /// The normal is zero unless a viewable object was hit; the plane position is the hit point
        /// shifted by the normal, for example a hit at (10,2,5) with normal (0,0,1) gives (10,2,6).
        /// The add mode is turned off after one plane.
        /// </summary>
        private void AddNewClipPlaneOnMouseClick(MousePosIntersect mousePosHitTest)
        {
            var normal = new Point3dfm() { X = 0, Y = 0, Z = 0 };
            if (mousePosHitTest.Type == MousePosIntersect.ObjectType.ViewableObject)
            {
                normal = mousePosHitTest.Normal;
            }

            // When the normal is zero the position equals the hit point.
            var clipPos = new Vector3d()
            {
                X = mousePosHitTest.Coordinate.X + normal.X,
                Y = mousePosHitTest.Coordinate.Y + normal.Y,
                Z = mousePosHitTest.Coordinate.Z + normal.Z
            };
            // Unlike the public AddClipPlane overload, this call passes false as the last
            // argument.
            var id = _sceneControl.AddClipPlane(clipPos, normal, false);
            _renderViewerViewModel.OnClipPlaneAdded(id);

            _renderViewerViewModel.ToggleAddClipPlaneModeCommand.IsChecked = false;
        }
        /// <summary>
        /// Walks the subtree depth first: an invisible child is skipped along with its whole
        /// subtree, and a logical child is not added although its children are still scanned.
        /// </summary>
        private void ScanChilds(ObjectNodeViewModel node, List<IfcNodeId> nodeList)
        {
            foreach (var child in node.Children)
            {
                if (child.IsVisible)
                {
                    if (!child.IsLogicalNode)
                    {
                        nodeList.Add(child.NodeId);
                    }
                    ScanChilds(child, nodeList);
                }
            }
        }
        /// <summary>
        /// Places a clip box at the hit point, offset by the normal as for clip planes, around the
        /// visible nodes of the current selection, then turns the add mode off.
        /// </summary>
        private void AddNewClipBoxOnMouseClick(MousePosIntersect mousePosHitTest)
        {
            var normal = new Point3dfm() { X = 0, Y = 0, Z = 0 };
            if (mousePosHitTest.Type == MousePosIntersect.ObjectType.ViewableObject)
            {
                normal = mousePosHitTest.Normal;
            }

            var clipPos = new Point3dfm()
            {
                X = mousePosHitTest.Coordinate.X + normal.X,
                Y = mousePosHitTest.Coordinate.Y + normal.Y,
                Z = mousePosHitTest.Coordinate.Z + normal.Z
            };

            // Stays empty when nothing visible is selected, and is then passed to the scene as an
            // empty array.
            var nodeList = new List<IfcNodeId>();

            // Each selected node follows the same visibility and logical node rules as its
            // descendants in ScanChilds.
            foreach (ObjectNodeViewModel node in _renderViewerViewModel.ObjectsTree.SelectedObjects)
            {
                if (node.IsVisible)
                {
                    if (!node.IsLogicalNode)
                    {
                        nodeList.Add(node.NodeId);
                    }
                    ScanChilds(node, nodeList);
                }
            }
            _sceneControl.AddClipBox(nodeList.ToArray(), clipPos, normal);

            _renderViewerViewModel.ToggleAddClipBoxCommand.IsChecked = false;
        }
        /// <summary>
        /// Without Ctrl, every selection is cleared first and the clicked point id is passed; with
        /// Ctrl the point id is replaced by -1.
        /// </summary>
        public void SelectMeasurementTool(uint iToolId, int iToolPointId, bool isWithCtrlModifier)
        {
            if (!isWithCtrlModifier)
            {
                UnselectAll();
            }

            _renderViewerViewModel.ChangeSelectedMeasure(iToolId, isWithCtrlModifier ? -1 : iToolPointId);
        }

        public void UnselectMeasureTools()
        {
            _renderViewerViewModel.ClearMeasureSelected();
        }

        /// <summary>
        /// Touch point hits never get a menu; when the scene reports that it showed the menu,
        /// capture is dropped so the next drag re-anchors.
        /// </summary>
        private void ShowRenderContextMenu(MousePosIntersect mousePosHitTest)
        {
            // Для тачпоинтов контекстное меню не показываем
            if (mousePosHitTest?.Type == MousePosIntersect.ObjectType.TouchPoint)
            {
                return;
            }
            if (_sceneControl.ShowContextMenu())
            {
                _mouseCaptured = false;
            }
        }

        /// <summary>
        /// Flags are combined as bits, and mouse navigation stays active while any bit is set: with
        /// Flight and Rotate both on, releasing Rotate leaves Flight set and navigation active.
        /// </summary>
        public void SetNavigationByMouseActive(NavigationFlags flag, bool activate)
        {
            if (activate)
            {
                _flags |= flag;
            }
            else
            {
                _flags &= ~flag;
            }

            // The proxy is checked for null, so this call is harmless after Dispose.
            _sceneControl?.SetNavigationByMouseActive((uint)_flags != 0);
        }

        /// <summary>
        /// Bit set of navigation modes currently driven by held mouse buttons.
        /// </summary>
        NavigationFlags _flags = 0;

        /// <summary>
        /// Without Ctrl, clears clip plane, clip box, RealView and measurement selection, and
        /// clears the touch point selection only when no remark popup is being edited or created.
        /// </summary>
        public void OnMeshesSelectionComplete(IfcNodeId? newSelection, bool isWithCtrlModifier)
        {
            if (!isWithCtrlModifier)
            {
                UnSelectClipPlane();
                UnselectClipBox();
                if (!IsRemarkPopupOpenInEditMode())
                    UnSelectTouchPoint();
                UnSelectRealViewObject();
                UnselectMeasureTools();
            }
        }

        /// <summary>
        /// Clears every selection kind, including the touch point selection, regardless of any open
        /// popup.
        /// </summary>
        public void UnselectAll()
        {
            UnSelectClipPlane();
            UnselectClipBox();
            UnSelectTouchPoint();
            UnSelectRealViewObject();
            UnselectMeasureTools();
            UnSelectObjects();
        }

        /// <summary>
        /// Does nothing for the touch point already selected; otherwise finds the remark whose
        /// value is this touch point id. If none matches, FirstOrDefault returns a default pair, so
        /// the key type's default is passed.
        /// </summary>
        private void SelectRemark(uint touchPointId)
        {
            if (touchPointId == _selectedTouchPoint?.Item1)
            {
                // touchpoint is already selected
                return;
            }

            var popupItem = _renderViewerViewModel.RemarkIds.FirstOrDefault(x => x.Value == touchPointId);
            _renderViewerViewModel.RemarksController.SelectRemark(popupItem.Key, false, true);
        }

        private void UnSelectRemarks()
        {
            if (IsRemarkPopupOpenInEditMode()) return;

            _renderViewerViewModel.RemarksController.SelectRemark(null, false, false);
        }

        /// <summary>
        /// True when the opened remark popup is in edit mode or is a new-remark popup; false when
        /// no popup is open.
        /// </summary>
        private bool IsRemarkPopupOpenInEditMode() => _renderViewerViewModel.PopupsController.GetOpenedRemarkPopup()?.IsInEditMode == true
            || _renderViewerViewModel.PopupsController.GetOpenedRemarkPopup()?.IsNewRemarkPopup == true;

        /// <summary>
        /// The view model may handle the click itself; a repeat click on the selected touch point
        /// while a popup is open does nothing, so the popup is not reopened.
        /// </summary>
        private void OnTouchPointClick(uint touchPointId)
        {
            if (_renderViewerViewModel.TryHandleTouchPointClick(touchPointId)) return;
            if (touchPointId == _selectedTouchPoint?.Item1
                && _renderViewerViewModel.PopupsController.GetOpenedRemarkPopup() is object)
            {
                return;
            }
            SelectRemark(touchPointId);
            ShowTouchPointPopup(touchPointId);
        }

        /// <summary>
        /// Тачпоинт нужен для обозначения точки в трёхмерном пространстве, в которой ставят заметку.
        /// </summary>
        /// <param name="point3dfm">Координаты точки в относительных единицах для узла IFC-сцены.</param>
        /// <param name="colorScheme">Цветовая схема точки.</param>
        /// <param name="touchPointType">Тип тачпоинта.</param>
        /// <param name="nodeId">Узел элемента ифк, к которому прикреплен тачпоинт.</param>
        public uint AddTouchPoint(Point3dfm point3dfm, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType, IfcNodeId nodeId)
        {
            // The scene assigns the id; if it matches the currently selected touch point, its
            // selection is reapplied in the scene.
            var touchId = _sceneControl.AddTouchPoint(point3dfm, colorScheme, touchPointType, nodeId);
            if (!_touchPoints.Contains(touchId))
            {
                _touchPoints.Add(touchId);
            }

            if (_selectedTouchPoint != null && _selectedTouchPoint.Item1 == touchId)
            {
                // select the newly added touchPoint
                _sceneControl.SetTouchPointSelection(touchId, true, nodeId);
            }

            return touchId;
        }

        /// <summary>
        /// A selected touch point is unselected first: remark deselection is queued on the
        /// dispatcher, while the touch point selection is cleared at once.
        /// </summary>
        public void DeleteTouchPoint(uint touchPointId, IfcNodeId nodeId)
        {
            if (_selectedTouchPoint != null && _selectedTouchPoint.Item1 == touchPointId)
            {
                RunSync(UnSelectRemarks);
                UnSelectTouchPoint();
            }
            _sceneControl.DeleteTouchPoint(touchPointId, nodeId);
            _touchPoints.Remove(touchPointId);
        }

        /// <summary>
        /// RealView and measurement selection are cleared even when the same touch point is already
        /// selected and the method returns early.
        /// </summary>
        public void SelectTouchPoint(uint touchPointId, bool showInList, IfcNodeId nodeId)
        {
            UnSelectRealViewObject();
            UnselectMeasureTools();
            if (_selectedTouchPoint != null)
            {
                if (touchPointId == _selectedTouchPoint.Item1)
                {
                    return;
                }

                UnSelectTouchPoint();
            }

            _selectedTouchPoint = new Tuple<uint, IfcNodeId>(touchPointId, nodeId);
            _sceneControl.SetTouchPointSelection(touchPointId, true, nodeId);
        }

        /// <summary>
        /// The popup is hidden only when the remarks controller allows it; the scene selection and
        /// field are cleared only when the controller allows unselecting, otherwise the touch point
        /// stays selected.
        /// </summary>
        public void UnSelectTouchPoint()
        {
            // unload the popup on changing the remark selection; other path is calling ChangePopupPlacement
            if ((_renderViewerViewModel.RemarksController.ShouldHideRemarkPopup) &&
                (_renderViewerViewModel.PopupsController.GetOpenedRemarkPopup() != null))
            {
                HideTouchPointPopup();
            }

            // Nothing more happens when no touch point is selected or after Dispose.
            if (_selectedTouchPoint == null || _renderViewerViewModel == null)
                return;

            // of the touchpoint is created by touchpoint editing process it shouldn't be removed or deselected here
            // otherwise the EditedComment property won't be saved in the touchpoint;
            // see BimViewer.Viewer.Remarks\Adapters\RemarksController.cs
            if (_renderViewerViewModel.RemarksController.ShouldUnselectRemarkTouchPoint)
            {
                _sceneControl.SetTouchPointSelection(_selectedTouchPoint.Item1, false, _selectedTouchPoint.Item2);
                _selectedTouchPoint = null;
            }
        }

        /// <summary>
        /// A popup opens only when exactly one remark maps to this touch point; zero or several
        /// matches show nothing.
        /// </summary>
        private void ShowTouchPointPopup(uint touchPointId)
        {
            var remarkIds = _renderViewerViewModel.RemarkIds.Where(x => x.Value == touchPointId)
                .Select(x => x.Key).ToList();
            if (remarkIds.Count == 1)
                // remark was attached to the singleTouchpoint
            {
                _renderViewerViewModel.RemarksController.ShowRemarkPopup(remarkIds.First());
            }
        }

        /// <summary>
        /// Checks the view model for null so it can run after Dispose.
        /// </summary>
        private void HideTouchPointPopup()
        {
            if (_renderViewerViewModel != null)
                _renderViewerViewModel.PopupsController.HideRemarkPopup();
        }

        private void InvalidateTouchPointPopupPlacement()
        {
            _sceneControl.InvalidateRemarkPopupPlacement();
        }

        /// <summary>
        /// Forwards directly to the scene; every touch point of the given type is shown or hidden
        /// there.
        /// </summary>
        public void SetTouchPointsVisibility(TouchPointType touchPointType, bool isVisible)
        {
            _sceneControl.SetTouchPointsVisibility(touchPointType, isVisible);
        }

        public void SetTouchPointStatus(uint touchPointId, string statusName, IfcNodeId id)
        {
            _sceneControl.SetTouchPointStatus(touchPointId, statusName, id);
        }
        /// <summary>
        /// Casts each coordinate and normal component to float, adds the plane to the scene and
        /// notifies the view model in the same way as the click path.
        /// </summary>
        public uint AddClipPlane(ClipPlane clipPlane)
        {
            var id = _sceneControl.AddClipPlane(new Vector3d
                {
                    X = (float)clipPlane.X,
                    Y = (float)clipPlane.Y,
                    Z = (float)clipPlane.Z
                }, new Point3dfm
                {
                    X = (float)clipPlane.NormalX,
                    Y = (float)clipPlane.NormalY,
                    Z = (float)clipPlane.NormalZ
                },
                true);
            _renderViewerViewModel.OnClipPlaneAdded(id);

            return id;
        }

        public void InvertClipPlane(uint clipPlaneId)
        {
            _sceneControl.InvertClipPlane(clipPlaneId);
        }

        public void DeleteClipPlane(uint clipPlaneId)
        {
            _sceneControl.DeleteClipPlane(clipPlaneId);
        }

        public ClipPlane GetClipPlaneData(uint clipPlaneId)
        {
            return _sceneControl.GetClipPlaneData(clipPlaneId);
        }

        public void ClearClipPlanes()
        {
            _sceneControl.ClearClipPlanes();
        }

        public void ClearClipBoxes()
        {
            _sceneControl.ClearClipBoxes();
        }

        public List<ClipBoxData> GetClipBoxesData()
        {
            return _sceneControl.GetClipBoxesData();
        }
        public uint AddClipBox(ClipBoxData clipBox)
        {
            return _sceneControl.AddClipBox(clipBox);
        }

        /// <summary>
        /// Resets the selection in the scene and the view model's record together so that the two
        /// stay in step.
        /// </summary>
        public void UnSelectClipPlane()
        {
            _sceneControl.ResetClipPlaneSelection();
            _renderViewerViewModel.ClearClipPlaneSelected();
        }

        /// <summary>
        /// Without Ctrl, every other selection is cleared and only this plane is selected; with
        /// Ctrl the plane is toggled using the view model's record of whether it is selected.
        /// </summary>
        public void SelectClipPlane(uint clipPlaneId, bool isWithCtrlModifier)
        {
            if (!isWithCtrlModifier)
            {
                UnSelectClipPlane();
                UnselectClipBox();
                UnSelectObjects();
                UnSelectRealViewObject();
                UnselectMeasureTools();
                _sceneControl.SetClipPlaneSelection(clipPlaneId, true);
                _renderViewerViewModel.ChangeClipPlaneSelected(clipPlaneId, true);
            }
            else
            {
                // The toggle reads the view model, so the scene and view model must agree for it
                // to flip correctly.
                var alreadySelected = _renderViewerViewModel.IsClipPlaneSelected(clipPlaneId);
                _sceneControl.SetClipPlaneSelection(clipPlaneId, !alreadySelected);
                _renderViewerViewModel.ChangeClipPlaneSelected(clipPlaneId, !alreadySelected);
            }
        }

        /// <summary>
        /// Without Ctrl, other selections are cleared and the box is selected; with Ctrl the box is
        /// toggled using the scene's own selection state.
        /// </summary>
        public void SelectClipBox(uint clipBoxId, bool isWithCtrlModifier)
        {
            var clipBoxSelected = false;
            if (!isWithCtrlModifier)
            {
                UnSelectClipPlane();
                UnselectClipBox();
                UnSelectObjects();
                UnSelectRealViewObject();
                UnselectMeasureTools();
                clipBoxSelected = true;
            }
            else
            {
                clipBoxSelected = !_sceneControl.IsClipBoxSelected(clipBoxId);
            }
            // The scene returns how many boxes are now selected, and the view model stores that
            // count.
            var numClipBoxesSelected = _sceneControl.SetClipBoxSelection(clipBoxId, clipBoxSelected);
            _renderViewerViewModel.ChangeClipBoxSelected(numClipBoxesSelected);
        }

        /// <summary>
        /// Sets the count to 0 directly instead of reading it back from the scene.
        /// </summary>
        public void UnselectClipBox()
        {
            _sceneControl.SetClipBoxSelection(UNSELECT_CLIP_BOXES, false);
            _renderViewerViewModel.NumClipBoxesSelected = 0;
        }

        public void DeleteSelectedClipBoxes()
        {
            _sceneControl.DeleteSelectedClipBoxes();
            UnselectClipBox();
        }

        /// <summary>
        /// Without Ctrl, clip, remark, RealView and measurement selections are cleared before the
        /// object tree selects the node.
        /// </summary>
        private void UpdateObjectsSelection(IfcNodeId objectId, MouseButtons button, bool isWithCtrlModifier)
        {
            if (!isWithCtrlModifier)
            {
                UnSelectClipPlane();
                UnselectClipBox();
                UnSelectRemarks();
                UnSelectRealViewObject();
                UnselectMeasureTools();
            }
            // Only the right button maps to the WPF right button; left, middle and any other
            // button are sent as left.
            _renderViewerViewModel.ObjectsTree.SelectObjectNode(new ObjectClickEventArgs(objectId, 
                button == MouseButtons.Right ? MouseButton.Right : MouseButton.Left, isWithCtrlModifier));
        }

        /// <summary>
        /// Selecting the empty node id with a left click and no Ctrl is how the object tree's
        /// selection is cleared.
        /// </summary>
        public void UnSelectObjects()
        {
            _renderViewerViewModel.ObjectsTree.SelectObjectNode(new ObjectClickEventArgs(IfcNodeId.Empty, MouseButton.Left, false));
        }

        /// <summary>
        /// Without Ctrl, object, remark, clip and measurement selections are cleared; the touch
        /// point selection is left as it is.
        /// </summary>
        public void SelectRealViewObject(uint objectId, bool isWithCtrlModifier, Guid? photoId = default(Guid?), bool setCamera = false)
        {
            if (!isWithCtrlModifier)
            {
                UnSelectObjects();
                UnSelectRemarks();
                UnSelectClipPlane();
                UnselectClipBox();
                UnselectMeasureTools();
            }

            // An id of 0 resets the scene selection instead of selecting, yet the listener is
            // still notified with 0.
            if (objectId != 0)
            {
                _sceneControl.SelectRealViewObject(objectId);
            }
            else
            {
                _sceneControl.ResetRealViewObjectSelection();
            }

            // The photo id and camera flag are forwarded only to the listener; the scene call uses
            // just the object id.
            _renderViewerViewModel.RealViewSceneObjectsListener?.OnSceneObjectSelected(objectId, photoId, setCamera);
        }

        public void UnSelectRealViewObject()
        {
            _sceneControl.ResetRealViewObjectSelection();

            _renderViewerViewModel.RealViewSceneObjectsListener?.OnSceneObjectUnselected();
        }

        /// <summary>
        /// Virtual so that the modifier source can be replaced; callers compare it for equality
        /// with Control, so Ctrl+Shift does not count as Ctrl.
        /// </summary>
        protected virtual ModifierKeys GetKeyboardModifiers()
        {
            return Keyboard.Modifiers;
        }

        /// <summary>
        /// Drops both references and empties the touch point set; afterwards only members that
        /// check for null are usable.
        /// </summary>
        public void Dispose()
        {
            _sceneControl = null;
            _renderViewerViewModel = null;
            _touchPoints.Clear();
        }
        /// <summary>
        /// Consumes undo only while model part move points are being specified, stepping back one
        /// point; false lets the caller handle undo.
        /// </summary>
        public bool ProcessUndoLocally()
        {
            if (_sceneControl.MoveModelPartIsSpecifyingPoints())
            {
                _sceneControl.MoveModelPartUndoPoint();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors ProcessUndoLocally: redo is consumed only during point specification, and false
        /// otherwise.
        /// </summary>
        public bool ProcessRedoLocally()
        {
            if (_sceneControl.MoveModelPartIsSpecifyingPoints())
            {
                _sceneControl.MoveModelPartRedoPoint();
                return true;
            }

            return false;
        }
    }
}
