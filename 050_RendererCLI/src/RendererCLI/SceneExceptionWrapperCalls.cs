// Written from ISceneInterface's callers: the calls of 050's SceneExceptionWrapper (its source holds only
// its construction, error report and release), each passed to the scene, a failure handed to the error handler.
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Welletec.Pilot.BimUtils;

namespace RendererCLI
{
    public partial class SceneExceptionWrapper
    {
        // A failed call goes to the error handler through ReportError (050), with the failure's
        // own stack trace, and answers its default.
        private void Report(Exception exception)
        {
            // new StackTrace(exception, true) builds its frames from the point where the exception
            // was thrown, not from this method's call site. The true asks for file and line
            // details where symbols allow them. Only the Message and this exception's own frames
            // are passed on, so the exception type and any inner exception's trace do not reach
            // ReportError.
            ReportError(exception.Message, new StackTrace(exception, true));
        }

        /// <summary>
        /// Every method below has the same shape. It forwards its arguments unchanged, in order, to
        /// _scene. If that call throws any exception, it calls Report and then returns the default
        /// value of its return type instead of rethrowing. Because of this, no caller of the
        /// wrapper ever sees an exception from the scene.
        /// </summary>
        public int Initialize(ISceneFeedback feedback, IntPtr handle, int colorScheme, int language, bool graphicalDebugMode, string fontName, double fontSize, float dpiX, float dpiY)
        {
            // _scene! only silences the nullable warning. A call made while _scene is still null
            // throws NullReferenceException inside the try, so it is reported like a scene
            // failure. On failure Initialize returns 0, so a caller can't tell that failure from a
            // scene that itself returned 0.
            try { return _scene!.Initialize(feedback, handle, colorScheme, language, graphicalDebugMode, fontName, fontSize, dpiX, dpiY); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        /// <summary>
        /// The bitmap goes to the scene as the same reference. The wrapper neither disposes nor
        /// keeps it, so whoever owns the bitmap keeps that ownership whether or not the call fails.
        /// </summary>
        public void AddBitmapResource(Bitmap bitmap, string textureId)
        {
            try { _scene!.AddBitmapResource(bitmap, textureId); }
            catch (Exception exception) { Report(exception); }
        }

        public uint AddClipPlane(Vector3d iPoint, Point3dfm iNormal, bool isPositionGlobal)
        {
            // A failure returns 0 as the plane id. A caller that stores it without checking would
            // later pass 0 to DeleteClipPlane, InvertClipPlane, GetClipPlaneData or
            // SetClipPlaneSelection.
            try { return _scene!.AddClipPlane(iPoint, iNormal, isPositionGlobal); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void AddCloudPoints<T>(T dataSource, string modelPartCacheDirectory, IfcNode iNode, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, double scaling)
        {
            // The type argument is passed on explicitly, so the scene gets the same T the caller
            // used. T has no constraint here, so any source type, including a null reference,
            // reaches the scene unchanged.
            try { _scene!.AddCloudPoints<T>(dataSource, modelPartCacheDirectory, iNode, localOrigin, modelPartPlacement, scaling); }
            catch (Exception exception) { Report(exception); }
        }

        public void AddMeshes(IfcNode node, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, bool isVisible, bool isSelected)
        {
            // The wrapper undoes nothing after a failure. Whatever the scene added before it threw
            // stays, and the caller only learns of the failure through the error handler.
            try { _scene!.AddMeshes(node, localOrigin, modelPartPlacement, isVisible, isSelected); }
            catch (Exception exception) { Report(exception); }
        }

        public uint AddRealViewObject(double originX, double originY, double originZ, double yaw, double pitch)
        {
            // The origin and angles go through as plain doubles, with no unit or range check in
            // the wrapper. A failure returns 0, the same type of id that DeleteRealViewObject and
            // SelectRealViewObject take.
            try { return _scene!.AddRealViewObject(originX, originY, originZ, yaw, pitch); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void AddTessellation(Tessellation iMesh)
        {
            try { _scene!.AddTessellation(iMesh); }
            catch (Exception exception) { Report(exception); }
        }

        public uint AddTouchPoint(Point3dfm point, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType, ValueType nodeId)
        {
            // nodeId is typed ValueType, so any struct id given here is boxed on the way in.
            // DeleteTouchPoint, SetTouchPointSelection and SetTouchPointStatus take their ids the
            // same way. A failure returns 0 as the touch point id.
            try { return _scene!.AddTouchPoint(point, colorScheme, touchPointType, nodeId); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public int MeasurementsGetType()
        {
            // A failure returns 0, which a caller reads as if it were a real measurement type.
            // Calling MeasurementsSetType with that value would pass 0 back to the scene.
            try { return _scene!.MeasurementsGetType(); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void MeasurementsSetType(int type)
        {
            try { _scene!.MeasurementsSetType(type); }
            catch (Exception exception) { Report(exception); }
        }

        public void MeasurementsCancel()
        {
            try { _scene!.MeasurementsCancel(); }
            catch (Exception exception) { Report(exception); }
        }

        public void MeasurementsClearSelection()
        {
            try { _scene!.MeasurementsClearSelection(); }
            catch (Exception exception) { Report(exception); }
        }

        public string MeasurementsGetSelectedToolsText()
        {
            // default! for a string is null even though the return type is non-nullable. A caller
            // that trusts the signature can receive null after a failure.
            try { return _scene!.MeasurementsGetSelectedToolsText(); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public bool MeasurementsHasSelectedTools()
        {
            // A failure returns false, which reads the same as "no tools selected". A caller
            // guarding MeasurementsDeleteSelectedTools with this would then skip the delete.
            try { return _scene!.MeasurementsHasSelectedTools(); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void MeasurementsSelectTool(uint measureId, int measurePointId)
        {
            try { _scene!.MeasurementsSelectTool(measureId, measurePointId); }
            catch (Exception exception) { Report(exception); }
        }

        public void MeasurementsDeleteSelectedEditControl()
        {
            try { _scene!.MeasurementsDeleteSelectedEditControl(); }
            catch (Exception exception) { Report(exception); }
        }

        public void MeasurementsDeleteSelectedTools()
        {
            try { _scene!.MeasurementsDeleteSelectedTools(); }
            catch (Exception exception) { Report(exception); }
        }

        public bool MeasurementsIsInputToolInProgress()
        {
            // A failure returns false, so a failed query looks like no input tool being in
            // progress.
            try { return _scene!.MeasurementsIsInputToolInProgress(); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void MeasurementsTryInputPoint()
        {
            try { _scene!.MeasurementsTryInputPoint(); }
            catch (Exception exception) { Report(exception); }
        }

        public void MeasurementsRecalculate()
        {
            try { _scene!.MeasurementsRecalculate(); }
            catch (Exception exception) { Report(exception); }
        }

        public void MoveModelPartSetType(int type)
        {
            // The int goes through unchecked. The wrapper holds no copy of the type, so
            // MoveModelPartGetType always asks the scene again.
            try { _scene!.MoveModelPartSetType(type); }
            catch (Exception exception) { Report(exception); }
        }

        public int MoveModelPartGetType()
        {
            // A failure returns 0, the same as a scene that reports type 0.
            try { return _scene!.MoveModelPartGetType(); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public bool MoveModelPartIsSpecifyingModelPart()
        {
            // Both "is specifying" queries return false on failure, so a caller would act as if
            // neither step is active.
            try { return _scene!.MoveModelPartIsSpecifyingModelPart(); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public bool MoveModelPartIsSpecifyingPoints()
        {
            try { return _scene!.MoveModelPartIsSpecifyingPoints(); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void MoveModelPartSpecifyModelPart(Guid modelPartId)
        {
            try { _scene!.MoveModelPartSpecifyModelPart(modelPartId); }
            catch (Exception exception) { Report(exception); }
        }

        public bool MoveModelPartSpecifyPointClick()
        {
            // A failure returns false, which can't be told apart from a click the scene did not
            // accept.
            try { return _scene!.MoveModelPartSpecifyPointClick(); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void MoveModelPartUndoPoint()
        {
            // Undo and redo forward with no history kept in the wrapper. The order of these calls
            // is whatever order the scene receives them in.
            try { _scene!.MoveModelPartUndoPoint(); }
            catch (Exception exception) { Report(exception); }
        }

        public void MoveModelPartRedoPoint()
        {
            try { _scene!.MoveModelPartRedoPoint(); }
            catch (Exception exception) { Report(exception); }
        }

        public void ClearClipPlanes()
        {
            try { _scene!.ClearClipPlanes(); }
            catch (Exception exception) { Report(exception); }
        }

        public void ClearClipBoxes()
        {
            try { _scene!.ClearClipBoxes(); }
            catch (Exception exception) { Report(exception); }
        }

        public List<ClipBoxData>? GetClipBoxesData()
        {
            // The declared return type is nullable, so the null returned on failure fits the
            // signature. It is indistinguishable from a scene that has no clip box data to return.
            try { return _scene!.GetClipBoxesData(); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void ClearMeshesAndUpdate()
        {
            try { _scene!.ClearMeshesAndUpdate(); }
            catch (Exception exception) { Report(exception); }
        }

        public void ClearRealViewObjects()
        {
            try { _scene!.ClearRealViewObjects(); }
            catch (Exception exception) { Report(exception); }
        }

        public void EnterPanoramaMode()
        {
            // The wrapper keeps no panorama state. If EnterPanoramaMode fails, later panorama
            // calls and ExitPanoramaMode are still forwarded as usual.
            try { _scene!.EnterPanoramaMode(); }
            catch (Exception exception) { Report(exception); }
        }

        public void AddSphericalPanoramaImage(Bitmap bitmap, float rotationW, float rotationX, float rotationY, float rotationZ)
        {
            // The four rotation floats pass through in the order W, X, Y, Z, with no normalisation
            // or check in the wrapper.
            try { _scene!.AddSphericalPanoramaImage(bitmap, rotationW, rotationX, rotationY, rotationZ); }
            catch (Exception exception) { Report(exception); }
        }

        public void AddPerspectivePanoramaImage(Bitmap bitmap, float rotationW, float rotationX, float rotationY, float rotationZ, double focalLengthMeters, double principalPointXPx, double principalPointYPx, double pixelWidthMeters, double pixelHeightMeters)
        {
            // All ten values are forwarded by position. Several share type double, so a change in
            // argument order here would swap values silently instead of failing to compile.
            try { _scene!.AddPerspectivePanoramaImage(bitmap, rotationW, rotationX, rotationY, rotationZ, focalLengthMeters, principalPointXPx, principalPointYPx, pixelWidthMeters, pixelHeightMeters); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetPanoramaVisibilityFlags(bool hidePanoramaImage, bool hidePointCloud)
        {
            try { _scene!.SetPanoramaVisibilityFlags(hidePanoramaImage, hidePointCloud); }
            catch (Exception exception) { Report(exception); }
        }

        public void ExitPanoramaMode()
        {
            try { _scene!.ExitPanoramaMode(); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetPointCloudColorSource(int type)
        {
            try { _scene!.SetPointCloudColorSource(type); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetPointCloudPalette(uint[] argbColors)
        {
            // The array goes to the scene as the same reference, not a copy, so later changes to
            // it by the caller are made to that same array. A null array is passed on as it is.
            try { _scene!.SetPointCloudPalette(argbColors); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetPointCloudIntensityRange(float min, float max)
        {
            // min and max are not compared here. An inverted range, or NaN, reaches the scene
            // unchanged, and the same holds for the altitude range below.
            try { _scene!.SetPointCloudIntensityRange(min, max); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetPointCloudAltitudeRange(float min, float max, bool isAutoAltitude)
        {
            try { _scene!.SetPointCloudAltitudeRange(min, max, isAutoAltitude); }
            catch (Exception exception) { Report(exception); }
        }

        public void DeleteClipPlane(uint iId)
        {
            try { _scene!.DeleteClipPlane(iId); }
            catch (Exception exception) { Report(exception); }
        }

        public void DeleteRealViewObject(uint objectId)
        {
            try { _scene!.DeleteRealViewObject(objectId); }
            catch (Exception exception) { Report(exception); }
        }

        public void DeleteTouchPoint(uint iId, ValueType nodeId)
        {
            try { _scene!.DeleteTouchPoint(iId, nodeId); }
            catch (Exception exception) { Report(exception); }
        }

        public void Draw()
        {
            // When Draw throws on every frame, Report runs on every frame too, because nothing
            // here limits repeated reports.
            try { _scene!.Draw(); }
            catch (Exception exception) { Report(exception); }
        }

        public ClipPlane? GetClipPlaneData(uint iId)
        {
            // A failure returns null, the same as a scene with no data for that id.
            try { return _scene!.GetClipPlaneData(iId); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public CameraPosition? GetCurrentCameraPosition()
        {
            // A failure returns null, so a caller that saves and later restores the camera with
            // SetNewCameraPosition must handle null.
            try { return _scene!.GetCurrentCameraPosition(); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public int GetFPS()
        {
            // A failure returns 0, which a display of this value would show as zero frames per
            // second.
            try { return _scene!.GetFPS(); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public NodeViewBox? GetMeshesViewBox(IfcNodeId[] ids, bool isAbsolutePosition)
        {
            // A failure returns null. Both bounding box queries in this group can't tell a failure
            // from an empty result.
            try { return _scene!.GetMeshesViewBox(ids, isAbsolutePosition); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public NodeViewBox? GetObjectsBBox(bool iSelectedOnly, bool isAbsolutePosition)
        {
            try { return _scene!.GetObjectsBBox(iSelectedOnly, isAbsolutePosition); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public Point2dim? GetTouchPointCoordinates(uint iId)
        {
            // A failure returns null, the same as a touch point with no screen coordinates.
            try { return _scene!.GetTouchPointCoordinates(iId); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void InvertClipPlane(uint iId)
        {
            try { _scene!.InvertClipPlane(iId); }
            catch (Exception exception) { Report(exception); }
        }

        public Bitmap? MakeScreenBitmap(int width, int height, bool transparentColor, ScreenshotOptions screenshotOptions, RenderOptions renderOptions)
        {
            // A failure returns null. On success the wrapper neither keeps nor disposes the
            // returned bitmap, so it goes to the caller as is.
            try { return _scene!.MakeScreenBitmap(width, height, transparentColor, screenshotOptions, renderOptions); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void SaveMousePos(int x, int y)
        {
            try { _scene!.SaveMousePos(x, y); }
            catch (Exception exception) { Report(exception); }
        }

        public MousePosIntersect? MouseHover(double iMouseX, double iMouseY, bool showContour)
        {
            // A failure returns null, which a caller reads the same as nothing under the cursor.
            // MousePos below behaves the same way.
            try { return _scene!.MouseHover(iMouseX, iMouseY, showContour); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public MousePosIntersect? MousePos(double iMouseX, double iMouseY)
        {
            try { return _scene!.MousePos(iMouseX, iMouseY); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void Move(double iFromX, double iFromY, double iToX, double iToY)
        {
            // Both mouse positions are forwarded as raw doubles, and the same goes for
            // DoDraggingManipulate and Rotate. Nothing is scaled for DPI here, even though
            // SetDesktopDpi exists.
            try { _scene!.Move(iFromX, iFromY, iToX, iToY); }
            catch (Exception exception) { Report(exception); }
        }

        public void DoDraggingManipulate(double iFromX, double iFromY, double iToX, double iToY)
        {
            try { _scene!.DoDraggingManipulate(iFromX, iFromY, iToX, iToY); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetDraggingManipulate(MousePosIntersect.ObjectType draggingManipulate)
        {
            try { _scene!.SetDraggingManipulate(draggingManipulate); }
            catch (Exception exception) { Report(exception); }
        }

        public MousePosIntersect.ObjectType GetDraggingManipulate()
        {
            // A failure returns the default value of ObjectType, not an error code, so it looks
            // like a real answer from the scene.
            try { return _scene!.GetDraggingManipulate(); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void RemoveCustomColor(ValueType iObjectId)
        {
            try { _scene!.RemoveCustomColor(iObjectId); }
            catch (Exception exception) { Report(exception); }
        }

        public void RemoveStyleColor(ValueType iObjectId)
        {
            try { _scene!.RemoveStyleColor(iObjectId); }
            catch (Exception exception) { Report(exception); }
        }

        public void RemoveMesh(ValueType iMeshId)
        {
            try { _scene!.RemoveMesh(iMeshId); }
            catch (Exception exception) { Report(exception); }
        }

        public void UnloadModelPart(Guid modelPartId)
        {
            try { _scene!.UnloadModelPart(modelPartId); }
            catch (Exception exception) { Report(exception); }
        }

        public void ResetClipPlaneSelection()
        {
            try { _scene!.ResetClipPlaneSelection(); }
            catch (Exception exception) { Report(exception); }
        }

        public int AddClipBox(IfcNodeId[] ids, Point3dfm iPoint, Point3dfm iNormal)
        {
            // The two AddClipBox overloads are chosen by argument types at compile time. Each
            // returns 0 on failure.
            try { return _scene!.AddClipBox(ids, iPoint, iNormal); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public int AddClipBox(ClipBoxData clipBox)
        {
            try { return _scene!.AddClipBox(clipBox); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public int SetClipBoxSelection(uint clipBoxId, bool isSelected)
        {
            // A failure returns 0, the same as whatever the scene returns for 0.
            try { return _scene!.SetClipBoxSelection(clipBoxId, isSelected); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public bool IsClipBoxSelected(uint clipBoxId)
        {
            // A failure returns false, so the clip box looks unselected.
            try { return _scene!.IsClipBoxSelected(clipBoxId); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void DeleteSelectedClipBoxes()
        {
            try { _scene!.DeleteSelectedClipBoxes(); }
            catch (Exception exception) { Report(exception); }
        }

        public void ResetRealViewObjectSelection()
        {
            try { _scene!.ResetRealViewObjectSelection(); }
            catch (Exception exception) { Report(exception); }
        }

        public void Resize(int width, int height)
        {
            try { _scene!.Resize(width, height); }
            catch (Exception exception) { Report(exception); }
        }

        public void Rotate(double iFromX, double iFromY, double iToX, double iToY, bool orbiting)
        {
            try { _scene!.Rotate(iFromX, iFromY, iToX, iToY, orbiting); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetClipPlaneSelection(uint iId, bool isSelected)
        {
            try { _scene!.SetClipPlaneSelection(iId, isSelected); }
            catch (Exception exception) { Report(exception); }
        }

        public void SelectRealViewObject(uint objectId)
        {
            try { _scene!.SelectRealViewObject(objectId); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetCenterPoint(double x, double y, double z)
        {
            try { _scene!.SetCenterPoint(x, y, z); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetCheckDepth(ValueType iMeshId, bool isCheckDepth)
        {
            try { _scene!.SetCheckDepth(iMeshId, isCheckDepth); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetCustomColor(ValueType iObjectId, int r, int g, int b, int a)
        {
            // The colour parts are ints and the wrapper does not clamp them, so values outside 0
            // to 255 reach the scene. SetEdgesColor, by contrast, takes bytes, which keeps each
            // part in 0 to 255 by type.
            try { _scene!.SetCustomColor(iObjectId, r, g, b, a); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetStyleColor(ValueType iObjectId, int r, int g, int b, int a)
        {
            try { _scene!.SetStyleColor(iObjectId, r, g, b, a); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetDesktopDpi(float dpiX, float dpiY)
        {
            try { _scene!.SetDesktopDpi(dpiX, dpiY); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetDisplayMode(ValueType iMeshId, DisplayMode displayMode)
        {
            try { _scene!.SetDisplayMode(iMeshId, displayMode); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetEdgesColor(ValueType iMeshId, byte r, byte g, byte b, byte a)
        {
            try { _scene!.SetEdgesColor(iMeshId, r, g, b, a); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetFps(float fps)
        {
            try { _scene!.SetFps(fps); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetModelPartScaling(Guid modelPartId, double scaling)
        {
            try { _scene!.SetModelPartScaling(modelPartId, scaling); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetModelPartLocalOrigin(Guid modelPartId, Vector3d localOrigin)
        {
            try { _scene!.SetModelPartLocalOrigin(modelPartId, localOrigin); }
            catch (Exception exception) { Report(exception); }
        }

        public bool GetModelPartMovementLock(Guid modelPartId)
        {
            // A failure returns false, which reads as "not locked". A caller relying on this could
            // let a locked part be moved.
            try { return _scene!.GetModelPartMovementLock(modelPartId); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void SetModelPartMovementLock(Guid modelPartId, bool @lock)
        {
            // @lock is the keyword lock escaped for use as a parameter name.
            try { _scene!.SetModelPartMovementLock(modelPartId, @lock); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetImpulseDirection(int dir, bool add)
        {
            try { _scene!.SetImpulseDirection(dir, add); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetIncreasedImpulse(bool value)
        {
            try { _scene!.SetIncreasedImpulse(value); }
            catch (Exception exception) { Report(exception); }
        }

        public ModelPartPlacement GetModelPartPlacement(Guid modelPartId)
        {
            // A failure returns the default value of ModelPartPlacement: null if it is a class,
            // zero-filled if it is a struct. Passing that value back to SetModelPartPlacement
            // would forward it unchanged.
            try { return _scene!.GetModelPartPlacement(modelPartId); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void SetModelPartPlacement(Guid modelPartId, ModelPartPlacement placement)
        {
            try { _scene!.SetModelPartPlacement(modelPartId, placement); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetMousePointToCamera(double iMouseX, double iMouseY)
        {
            try { _scene!.SetMousePointToCamera(iMouseX, iMouseY); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetMoveByImpulseEnabled(bool value)
        {
            try { _scene!.SetMoveByImpulseEnabled(value); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetNewCameraPosition(CameraPosition newCameraPosition)
        {
            try { _scene!.SetNewCameraPosition(newCameraPosition); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetObjectsLoading()
        {
            try { _scene!.SetObjectsLoading(); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetRenderOptions(RenderOptions iRenderOptions, MeasurementToolsSettings measureSets)
        {
            try { _scene!.SetRenderOptions(iRenderOptions, measureSets); }
            catch (Exception exception) { Report(exception); }
        }

        public MousePosIntersect.ObjectType SetSelection(ValueType iMeshId, bool isSelected)
        {
            // A failure returns the default value of ObjectType instead of the type the scene
            // would report for the selection.
            try { return _scene!.SetSelection(iMeshId, isSelected); }
            catch (Exception exception) { Report(exception); return default!; }
        }

        public void SetTouchPointSelection(uint iPointId, bool isSelected, ValueType id)
        {
            try { _scene!.SetTouchPointSelection(iPointId, isSelected, id); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetTouchPointStatus(uint iPointId, string iStatus, ValueType id)
        {
            // The status string is forwarded as is, including null or empty.
            try { _scene!.SetTouchPointStatus(iPointId, iStatus, id); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetTouchPointsVisibility(TouchPointType touchPointType, bool visible)
        {
            try { _scene!.SetTouchPointsVisibility(touchPointType, visible); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetVisible(ValueType iMeshId, bool isVisible)
        {
            try { _scene!.SetVisible(iMeshId, isVisible); }
            catch (Exception exception) { Report(exception); }
        }

        public void SetNavigationByMouseActive(bool isActive)
        {
            try { _scene!.SetNavigationByMouseActive(isActive); }
            catch (Exception exception) { Report(exception); }
        }

        public void UpdateBVH()
        {
            try { _scene!.UpdateBVH(); }
            catch (Exception exception) { Report(exception); }
        }

        public void UpdateAllowedVirtualOrigins()
        {
            try { _scene!.UpdateAllowedVirtualOrigins(); }
            catch (Exception exception) { Report(exception); }
        }

        public void Zoom(double iMouseX, double iMouseY, int iDelta, bool ignorePickResult)
        {
            // iDelta goes through as the raw int. Its sign and size are not checked or scaled in
            // the wrapper.
            try { _scene!.Zoom(iMouseX, iMouseY, iDelta, ignorePickResult); }
            catch (Exception exception) { Report(exception); }
        }

        public void ZoomToFit()
        {
            try { _scene!.ZoomToFit(); }
            catch (Exception exception) { Report(exception); }
        }

        public void ZoomToFitSpecificArea(Point3dfm min, Point3dfm max)
        {
            try { _scene!.ZoomToFitSpecificArea(min, max); }
            catch (Exception exception) { Report(exception); }
        }

        public void ZoomToFitForMeshesIds(IfcNodeId[] ids, bool force)
        {
            try { _scene!.ZoomToFitForMeshesIds(ids, force); }
            catch (Exception exception) { Report(exception); }
        }

        public void ClickViewCubeBtn(uint id)
        {
            try { _scene!.ClickViewCubeBtn(id); }
            catch (Exception exception) { Report(exception); }
        }

        public void AddCollisionMeshes(IReadOnlyList<(Guid Id, MeshProperties Props, Tessellation Tess)> meshes)
        {
            // The list is passed as the same reference. The tuple element names Id, Props and Tess
            // exist only at compile time, so the scene receives plain value tuples.
            try { _scene!.AddCollisionMeshes(meshes); }
            catch (Exception exception) { Report(exception); }
        }

        public void RemoveCollisionMeshes(IReadOnlyList<Guid> ids)
        {
            // The ids are forwarded as the same list, so an empty list or duplicate ids reach the
            // scene unchanged.
            try { _scene!.RemoveCollisionMeshes(ids); }
            catch (Exception exception) { Report(exception); }
        }
    }
}
