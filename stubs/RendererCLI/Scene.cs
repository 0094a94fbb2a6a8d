// Stand-in for RendererCLI (050): the scene over the native renderer, which is not rebuilt here.
// Plain: it draws nothing; Initialize succeeds (0), queries answer empty (0, false, null).
#nullable enable
using System;
using System.Collections.Generic;
using System.Drawing;
using Welletec.Pilot.BimUtils;

namespace RendererCLI
{
    public class Scene : ISceneInterface
    {
        public virtual int Initialize(ISceneFeedback feedback, IntPtr handle, int colorScheme, int language, bool graphicalDebugMode, string fontName, double fontSize, float dpiX, float dpiY)
        { return default!; }

        public virtual void AddBitmapResource(Bitmap bitmap, string textureId)
        { }

        public virtual uint AddClipPlane(Vector3d iPoint, Point3dfm iNormal, bool isPositionGlobal)
        { return default!; }

        public virtual void AddCloudPoints<T>(T dataSource, string modelPartCacheDirectory, IfcNode iNode, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, double scaling)
        { }

        public virtual void AddMeshes(IfcNode node, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, bool isVisible, bool isSelected)
        { }

        public virtual uint AddRealViewObject(double originX, double originY, double originZ, double yaw, double pitch)
        { return default!; }

        public virtual void AddTessellation(Tessellation iMesh)
        { }

        public virtual uint AddTouchPoint(Point3dfm point, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType, ValueType nodeId)
        { return default!; }

        public virtual int MeasurementsGetType()
        { return default!; }

        public virtual void MeasurementsSetType(int type)
        { }

        public virtual void MeasurementsCancel()
        { }

        public virtual void MeasurementsClearSelection()
        { }

        public virtual string MeasurementsGetSelectedToolsText()
        { return default!; }

        public virtual bool MeasurementsHasSelectedTools()
        { return default!; }

        public virtual void MeasurementsSelectTool(uint measureId, int measurePointId)
        { }

        public virtual void MeasurementsDeleteSelectedEditControl()
        { }

        public virtual void MeasurementsDeleteSelectedTools()
        { }

        public virtual bool MeasurementsIsInputToolInProgress()
        { return default!; }

        public virtual void MeasurementsTryInputPoint()
        { }

        public virtual void MeasurementsRecalculate()
        { }

        public virtual void MoveModelPartSetType(int type)
        { }

        public virtual int MoveModelPartGetType()
        { return default!; }

        public virtual bool MoveModelPartIsSpecifyingModelPart()
        { return default!; }

        public virtual bool MoveModelPartIsSpecifyingPoints()
        { return default!; }

        public virtual void MoveModelPartSpecifyModelPart(Guid modelPartId)
        { }

        public virtual bool MoveModelPartSpecifyPointClick()
        { return default!; }

        public virtual void MoveModelPartUndoPoint()
        { }

        public virtual void MoveModelPartRedoPoint()
        { }

        public virtual void ClearClipPlanes()
        { }

        public virtual void ClearClipBoxes()
        { }

        public virtual List<ClipBoxData>? GetClipBoxesData()
        { return default!; }

        public virtual void ClearMeshesAndUpdate()
        { }

        public virtual void ClearRealViewObjects()
        { }

        public virtual void EnterPanoramaMode()
        { }

        public virtual void AddSphericalPanoramaImage(Bitmap bitmap, float rotationW, float rotationX, float rotationY, float rotationZ)
        { }

        public virtual void AddPerspectivePanoramaImage(Bitmap bitmap, float rotationW, float rotationX, float rotationY, float rotationZ, double focalLengthMeters, double principalPointXPx, double principalPointYPx, double pixelWidthMeters, double pixelHeightMeters)
        { }

        public virtual void SetPanoramaVisibilityFlags(bool hidePanoramaImage, bool hidePointCloud)
        { }

        public virtual void ExitPanoramaMode()
        { }

        public virtual void SetPointCloudColorSource(int type)
        { }

        public virtual void SetPointCloudPalette(uint[] argbColors)
        { }

        public virtual void SetPointCloudIntensityRange(float min, float max)
        { }

        public virtual void SetPointCloudAltitudeRange(float min, float max, bool isAutoAltitude)
        { }

        public virtual void DeleteClipPlane(uint iId)
        { }

        public virtual void DeleteRealViewObject(uint objectId)
        { }

        public virtual void DeleteTouchPoint(uint iId, ValueType nodeId)
        { }

        public virtual void Draw()
        { }

        public virtual ClipPlane? GetClipPlaneData(uint iId)
        { return default!; }

        public virtual CameraPosition? GetCurrentCameraPosition()
        { return default!; }

        public virtual int GetFPS()
        { return default!; }

        public virtual NodeViewBox? GetMeshesViewBox(IfcNodeId[] ids, bool isAbsolutePosition)
        { return default!; }

        public virtual NodeViewBox? GetObjectsBBox(bool iSelectedOnly, bool isAbsolutePosition)
        { return default!; }

        public virtual Point2dim? GetTouchPointCoordinates(uint iId)
        { return default!; }

        public virtual void InvertClipPlane(uint iId)
        { }

        public virtual Bitmap? MakeScreenBitmap(int width, int height, bool transparentColor, ScreenshotOptions screenshotOptions, RenderOptions renderOptions)
        { return default!; }

        public virtual void SaveMousePos(int x, int y)
        { }

        public virtual MousePosIntersect? MouseHover(double iMouseX, double iMouseY, bool showContour)
        { return default!; }

        public virtual MousePosIntersect? MousePos(double iMouseX, double iMouseY)
        { return default!; }

        public virtual void Move(double iFromX, double iFromY, double iToX, double iToY)
        { }

        public virtual void DoDraggingManipulate(double iFromX, double iFromY, double iToX, double iToY)
        { }

        public virtual void SetDraggingManipulate(MousePosIntersect.ObjectType draggingManipulate)
        { }

        public virtual MousePosIntersect.ObjectType GetDraggingManipulate()
        { return default!; }

        public virtual void RemoveCustomColor(ValueType iObjectId)
        { }

        public virtual void RemoveStyleColor(ValueType iObjectId)
        { }

        public virtual void RemoveMesh(ValueType iMeshId)
        { }

        public virtual void UnloadModelPart(Guid modelPartId)
        { }

        public virtual void ResetClipPlaneSelection()
        { }

        public virtual int AddClipBox(IfcNodeId[] ids, Point3dfm iPoint, Point3dfm iNormal)
        { return default!; }

        public virtual int AddClipBox(ClipBoxData clipBox)
        { return default!; }

        public virtual int SetClipBoxSelection(uint clipBoxId, bool isSelected)
        { return default!; }

        public virtual bool IsClipBoxSelected(uint clipBoxId)
        { return default!; }

        public virtual void DeleteSelectedClipBoxes()
        { }

        public virtual void ResetRealViewObjectSelection()
        { }

        public virtual void Resize(int width, int height)
        { }

        public virtual void Rotate(double iFromX, double iFromY, double iToX, double iToY, bool orbiting)
        { }

        public virtual void SetClipPlaneSelection(uint iId, bool isSelected)
        { }

        public virtual void SelectRealViewObject(uint objectId)
        { }

        public virtual void SetCenterPoint(double x, double y, double z)
        { }

        public virtual void SetCheckDepth(ValueType iMeshId, bool isCheckDepth)
        { }

        public virtual void SetCustomColor(ValueType iObjectId, int r, int g, int b, int a)
        { }

        public virtual void SetStyleColor(ValueType iObjectId, int r, int g, int b, int a)
        { }

        public virtual void SetDesktopDpi(float dpiX, float dpiY)
        { }

        public virtual void SetDisplayMode(ValueType iMeshId, DisplayMode displayMode)
        { }

        public virtual void SetEdgesColor(ValueType iMeshId, byte r, byte g, byte b, byte a)
        { }

        public virtual void SetFps(float fps)
        { }

        public virtual void SetModelPartScaling(Guid modelPartId, double scaling)
        { }

        public virtual void SetModelPartLocalOrigin(Guid modelPartId, Vector3d localOrigin)
        { }

        public virtual bool GetModelPartMovementLock(Guid modelPartId)
        { return default!; }

        public virtual void SetModelPartMovementLock(Guid modelPartId, bool @lock)
        { }

        public virtual void SetImpulseDirection(int dir, bool add)
        { }

        public virtual void SetIncreasedImpulse(bool value)
        { }

        public virtual ModelPartPlacement GetModelPartPlacement(Guid modelPartId)
        { return default!; }

        public virtual void SetModelPartPlacement(Guid modelPartId, ModelPartPlacement placement)
        { }

        public virtual void SetMousePointToCamera(double iMouseX, double iMouseY)
        { }

        public virtual void SetMoveByImpulseEnabled(bool value)
        { }

        public virtual void SetNewCameraPosition(CameraPosition newCameraPosition)
        { }

        public virtual void SetObjectsLoading()
        { }

        public virtual void SetRenderOptions(RenderOptions iRenderOptions, MeasurementToolsSettings measureSets)
        { }

        public virtual MousePosIntersect.ObjectType SetSelection(ValueType iMeshId, bool isSelected)
        { return default!; }

        public virtual void SetTouchPointSelection(uint iPointId, bool isSelected, ValueType id)
        { }

        public virtual void SetTouchPointStatus(uint iPointId, string iStatus, ValueType id)
        { }

        public virtual void SetTouchPointsVisibility(TouchPointType touchPointType, bool visible)
        { }

        public virtual void SetVisible(ValueType iMeshId, bool isVisible)
        { }

        public virtual void SetNavigationByMouseActive(bool isActive)
        { }

        public virtual void UpdateBVH()
        { }

        public virtual void UpdateAllowedVirtualOrigins()
        { }

        public virtual void Zoom(double iMouseX, double iMouseY, int iDelta, bool ignorePickResult)
        { }

        public virtual void ZoomToFit()
        { }

        public virtual void ZoomToFitSpecificArea(Point3dfm min, Point3dfm max)
        { }

        public virtual void ZoomToFitForMeshesIds(IfcNodeId[] ids, bool force)
        { }

        public virtual void ClickViewCubeBtn(uint id)
        { }

        public virtual void AddCollisionMeshes(IReadOnlyList<(Guid Id, MeshProperties Props, Tessellation Tess)> meshes)
        { }

        public virtual void RemoveCollisionMeshes(IReadOnlyList<Guid> ids)
        { }

        public void Dispose()
        {
        }
    }
}
