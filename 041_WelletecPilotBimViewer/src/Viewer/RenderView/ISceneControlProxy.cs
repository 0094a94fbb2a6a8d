/*
 * Low-level control of the scene: drawing, mouse picking and camera navigation, measurements,
 * moving model parts, touch points, clip planes and boxes, real view objects, the context menu,
 * movement by impulse and view cube clicks. Touch points, clip planes, clip boxes and real view
 * objects are each named by the uint id their Add method returns, and the select, delete and
 * status methods take that id back. Touch point calls also carry a node id.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    public interface ISceneControlProxy
    {
        void Draw();

        /// <summary>
        /// Saves a position given as ints, while hover and camera point methods take doubles.
        /// </summary>
        void SaveMousePos(int x, int y);

        /// <summary>
        /// Takes a nullable WPF Point and returns a MousePosIntersect.
        /// </summary>
        MousePosIntersect MousePos(Point? point);

        /// <summary>
        /// Hover also returns a MousePosIntersect and takes a flag for showing the contour.
        /// </summary>
        MousePosIntersect MouseHover(double x, double y, bool showContour);
        void SetMousePointToCamera(double x, double y);
        /// <summary>
        /// The dragging mode is set and read as a MousePosIntersect.ObjectType value, next to the
        /// method that performs the drag between two nullable points.
        /// </summary>
        void DoDraggingManipulate(Point? pointFrom, Point? pointTo);
        void SetDraggingManipulate(MousePosIntersect.ObjectType draggingManipulate);
        MousePosIntersect.ObjectType GetDraggingManipulate();

        /// <summary>
        /// Reads the placement of one model part by its Guid.
        /// </summary>
        ModelPartPlacement GetModelPartPlacement(Guid modelPartId);
        /// <summary>
        /// Move and rotate take a pair of nullable points, and rotate adds a flag for orbiting.
        /// </summary>
        void MoveCamera(Point? pointFrom, Point? pointTo);

        /// <summary>
        /// Zoom takes a MouseWheel value and a flag for ignoring the pick result.
        /// </summary>
        void ZoomCamera(MouseWheel wheel, bool ignorePickResult);
        void RotateCamera(Point? pointFrom, Point? pointTo, bool orbiting);
        void SetNavigationByMouseActive(bool isActive);

        /// <summary>
        /// These match the bounding box methods of IScene in their signatures.
        /// </summary>
        NodeViewBox GetMeshesViewBox(IfcNodeId[] ids, bool isAbsolutePosition);

        NodeViewBox GetObjectsBBox(bool iSelectedOnly, bool isAbsolutePosition);

        /// <summary>
        /// The measurement type is an int here as in IScene, so both sides must use the same
        /// values.
        /// </summary>
        int MeasurementsGetType();
        void MeasurementsSetType(int type);
        void MeasurementsCancel();
        void MeasurementsClearSelection();
        string MeasurementsGetSelectedToolsText();
        bool MeasurementsHasSelectedTools();
        /// <summary>
        /// A measurement tool is chosen by a uint measure id and an int measure point id.
        /// </summary>
        void MeasurementsSelectTool(uint measureId, int measurePointId);
        void MeasurementsDeleteSelectedEditControl();
        void MeasurementsDeleteSelectedTools();
        bool MeasurementsIsInputToolInProgress();
        /// <summary>
        /// Tries to input a measurement point and returns nothing, unlike the bool queries around
        /// it.
        /// </summary>
        void MeasurementsTryInputPoint();
        void MeasurementsRecalculate();

        void MoveModelPartSetType(int type);
        /// <summary>
        /// Move state is read as an int type plus two bools telling whether a model part or points
        /// are being specified.
        /// </summary>
        int MoveModelPartGetType();
        bool MoveModelPartIsSpecifyingModelPart();
        bool MoveModelPartIsSpecifyingPoints();
        void MoveModelPartSpecifyModelPart(Guid modelPartId);
        /// <summary>
        /// A click on a specified point returns a bool. Undo and redo take no arguments.
        /// </summary>
        bool MoveModelPartSpecifyPointClick();
        void MoveModelPartUndoPoint();
        void MoveModelPartRedoPoint();

        /// <summary>
        /// Returns the touch point's uint id. Deleting it, selecting it and setting its status take
        /// that id along with a node id.
        /// </summary>
        uint AddTouchPoint(Point3dfm point, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType, IfcNodeId nodeId);
        void DeleteTouchPoint(uint touchPointId, IfcNodeId nodeId);
        void SetTouchPointSelection(uint touchPointId, bool isSelected, IfcNodeId id);
        /// <summary>
        /// Visibility is set for a whole touch point type at once, not per id.
        /// </summary>
        void SetTouchPointsVisibility(TouchPointType touchPointType, bool visible);
        void SetTouchPointStatus(uint touchPointId, string statusName, IfcNodeId id);
       
        /// <summary>
        /// The point is a Vector3d while the normal is a Point3dfm. isPositionGlobal is a flag on
        /// how the point is given.
        /// </summary>
        uint AddClipPlane(Vector3d point, Point3dfm normal, bool isPositionGlobal);
        void InvertClipPlane(uint clipPlaneId);
        void DeleteClipPlane(uint clipPlaneId);
        ClipPlane GetClipPlaneData(uint id);
        void ClearClipPlanes();
        /// <summary>
        /// Selection is set per clip plane id and can be reset for all clip planes at once.
        /// </summary>
        void SetClipPlaneSelection(uint clipPlaneId, bool isSelected);
        void ResetClipPlaneSelection();

        /// <summary>
        /// One overload builds a box from node ids, a point and a normal. The other takes
        /// ClipBoxData. Both return a uint id.
        /// </summary>
        uint AddClipBox(IfcNodeId[] ids, Point3dfm point, Point3dfm normal);
        uint AddClipBox(ClipBoxData clipBox);
        /// <summary>
        /// Clip box selection returns an int, while clip plane selection returns nothing.
        /// </summary>
        int SetClipBoxSelection(uint clipBoxId, bool isSelected);
        bool IsClipBoxSelected(uint clipBoxId);
        /// <summary>
        /// Deleting works on the current clip box selection, not on an id.
        /// </summary>
        void DeleteSelectedClipBoxes();
        void ClearClipBoxes();

        List<ClipBoxData> GetClipBoxesData();

        /// <summary>
        /// A real view object is placed by its origin coordinates and its yaw and pitch angles. The
        /// uint id it returns is used for select and delete.
        /// </summary>
        uint AddRealViewObject(double originX, double originY, double originZ, double yaw, double pitch);
        void SelectRealViewObject(uint objectId);
        void DeleteRealViewObject(uint objectId);
        void ResetRealViewObjectSelection();
        void ClearRealViewObjects();

        /// <summary>
        /// Showing the context menu returns a bool. Closing it takes nothing.
        /// </summary>
        bool ShowContextMenu();
        void CloseContextMenu();

        void SetMoveByImpulseEnabled(bool value);
        /// <summary>
        /// Takes an int direction and a bool add flag.
        /// </summary>
        void SetImpulseDirection(int dir, bool add);
        void SetIncreasedImpulse(bool value);
        /// <summary>
        /// A view cube button is clicked by its uint id.
        /// </summary>
        void ClickViewCubeBtn(uint id);

        /// <summary>
        /// Asks for the remark popup placement to be recalculated.
        /// </summary>
        void InvalidateRemarkPopupPlacement();
        bool GetModelPartMovementLock(Guid modelPartId);
    }
}
